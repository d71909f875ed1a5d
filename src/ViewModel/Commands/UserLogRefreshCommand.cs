/*
 * Binds a refresh button to UserLogViewModel.UpdateList and is always enabled; UserLogPage also
 * calls UpdateList each time it appears.
 */
using System;
using System.Windows.Input;

namespace EmsMobileApp.ViewModel.Commands
{
    public class UserLogRefreshCommand : ICommand
    {
        UserLogViewModel ViewModel { get; set; }

        public UserLogRefreshCommand(UserLogViewModel viewModel)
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
            ViewModel.UpdateList();
        }
    }
}
