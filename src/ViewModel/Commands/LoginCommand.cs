/*
 * Command that enables LoginViewModel.Login only for a non-null User with a non-empty Password.
 */
using System;
using System.Windows.Input;
using EmsMobileApp.Model;

namespace EmsMobileApp.ViewModel.Commands
{
    public class LoginCommand : ICommand
    {
        LoginViewModel ViewModel { get; set; }

        public LoginCommand(LoginViewModel viewModel)
        {
            ViewModel = viewModel;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            var user = (User)parameter;

            if (user == null)
            {
                return false;
            }

            if (string.IsNullOrEmpty(user.Password))
            {
                return false;
            }

            return true;
        }

        public void Execute(object parameter)
        {
            // Execute ignores the User it receives, and Login reads the view model's own User, so
            // the object checked and the one used can differ.
            ViewModel.Login();
        }
    }
}
