/*
 * Binds a button to UserLogViewModel.Clear: it ignores its parameter and is always enabled.
 */
using System;
using System.Windows.Input;

namespace EmsMobileApp.ViewModel.Commands
{
    public class UserLogClearCommand : ICommand
    {
        UserLogViewModel ViewModel { get; set; }

        public UserLogClearCommand(UserLogViewModel viewModel)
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
            ViewModel.Clear();
        }
    }
}
