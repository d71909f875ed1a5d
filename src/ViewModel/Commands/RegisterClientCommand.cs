/*
 * Binds a button to EmsViewModel.RegisterClient: it ignores its parameter, is always enabled and
 * never raises CanExecuteChanged.
 */
using System;
using System.Windows.Input;

namespace EmsMobileApp.ViewModel.Commands
{
    public class RegisterClientCommand : ICommand
    {
        EmsViewModel ViewModel { get; set; }

        public RegisterClientCommand(EmsViewModel viewModel)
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
            ViewModel.RegisterClient();
        }
    }
}
