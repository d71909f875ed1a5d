/*
 * Applies a chosen LogTypeFilter: it is enabled only for a non-null filter, awaits the view
 * model's Filter, and puts the result into Logs.
 */
using EmsMobileApp.Model;
using System;
using System.Windows.Input;

namespace EmsMobileApp.ViewModel.Commands
{
    public class UserLogFilterCommand : ICommand
    {
        UserLogViewModel ViewModel { get; set; }

        public UserLogFilterCommand(UserLogViewModel viewModel)
        {
            ViewModel = viewModel;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            var filter = (LogTypeFilter)parameter;

            if (filter == null)
            {
                return false;
            }

            return true;
        }

        public async void Execute(object parameter)
        {
            var filter = (LogTypeFilter)parameter;

            // Logs changes only once Filter completes, so the list shown stays as it was until
            // then.
            ViewModel.Logs = await ViewModel.Filter(filter);
        }
    }
}
