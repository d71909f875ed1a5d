/*
 * Command that forwards an ActionButton to ActionExecuteViewModel.ExecuteAction, enabled only when
 * the button has a Url that is neither empty nor equal to Constants.DEFAULT_URL.
 */
using EmsMobileApp.Helpers;
using EmsMobileApp.Model;
using System;
using System.Windows.Input;

namespace EmsMobileApp.ViewModel.Commands
{
    public class ExecuteActionCommand : ICommand
    {
        ActionExecuteViewModel ViewModel;

        public ExecuteActionCommand(ActionExecuteViewModel viewModel)
        {
            ViewModel = viewModel;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            if (parameter == null)
            {
                return false;
            }

            var action = (ActionButton)parameter;

            if (action == null)
            {
                return false;
            }

            // For example, a Url that is null, empty or exactly Constants.DEFAULT_URL leaves the
            // command disabled; string.Equals here compares ordinally and is case-sensitive.
            if (string.IsNullOrEmpty(action.Url) || action.Url.Equals(Constants.DEFAULT_URL))
            {
                return false;
            }

            return true;
        }

        public void Execute(object parameter)
        {
            var action = (ActionButton)parameter;

            ViewModel.ExecuteAction(action);
        }
    }
}
