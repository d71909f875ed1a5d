/*
 * Sends the bound ActionButton to ActionUpdateViewModel.SaveAction and is enabled only when that
 * parameter is not null.
 */
using EmsMobileApp.Model;
using System;
using System.Windows.Input;

namespace EmsMobileApp.ViewModel.Commands
{
    public class UpdateActionCommand : ICommand
    {
        ActionUpdateViewModel ViewModel { get; set; }

        public UpdateActionCommand(ActionUpdateViewModel viewModel)
        {
            ViewModel = viewModel;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            // A parameter of another type throws InvalidCastException here rather than returning
            // false.
            var action = (ActionButton)parameter;

            if (action == null)
            {
                return false;
            }

            return true;
        }

        public void Execute(object parameter)
        {
            var action = (ActionButton)parameter;

            ViewModel.SaveAction(action);
        }
    }
}
