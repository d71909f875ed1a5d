/*
 * Command that lets ProfileViewModel change the password only when the bound User has a Password
 * and a PasswordConfirm that are both non-empty and equal.
 */
using EmsMobileApp.Model;
using System;
using System.Windows.Input;

namespace EmsMobileApp.ViewModel.Commands
{
    public class PasswordCommand : ICommand
    {
        ProfileViewModel ViewModel { get; set; }

        public PasswordCommand(ProfileViewModel viewModel)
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

            if (string.IsNullOrEmpty(user.Password) || string.IsNullOrEmpty(user.PasswordConfirm))
            {
                return false;
            }

            // The != operator compares string contents ordinally, so "abc" and "ABC" differ and
            // disable the command.
            if(user.Password != user.PasswordConfirm)
            {
                return false;
            }

            return true;
        }

        public void Execute(object parameter)
        {
            // PasswordChange uses only this user's Password.
            var user = (User)parameter;

            ViewModel.PasswordChange(user);
        }
    }
}
