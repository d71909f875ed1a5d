/*
 * Always-executable command that casts its parameter to ActionButton and hands it to
 * ActionSetupViewModel.ModifyAction.
 */
using EmsMobileApp.Model;
using System;
using System.Windows.Input;

namespace EmsMobileApp.ViewModel.Commands
{
    public class ModifyActionCommand : ICommand
    {
        ActionSetupViewModel ViewModel { get; set; }

        public ModifyActionCommand(ActionSetupViewModel viewModel)
        {
            ViewModel = viewModel;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            // Because CanExecute checks nothing, a null parameter reaches ModifyAction as null,
            // and an object that is not an ActionButton throws here.
            var action = (ActionButton)parameter;

            ViewModel.ModifyAction(action);
        }
    }
}
