/*
 * Always-executable command that ignores its parameter and calls GenerateCard on the
 * EmployeeViewModel passed to its constructor; CanExecute accepts any value, including null.
 */
using EmsMobileApp.Model;
using System;
using System.Windows.Input;

namespace EmsMobileApp.ViewModel.Commands
{
    public class GenerateCardCommand : ICommand
    {
        EmployeeViewModel ViewModel { get; set; }

        public GenerateCardCommand(EmployeeViewModel viewModel)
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
            ViewModel.GenerateCard();
        }
    }
}
