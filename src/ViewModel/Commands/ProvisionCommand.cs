/*
 * Command that sends the bound Provision to ProvisionViewModel.ProvisionServerRequest, enabled
 * only for a non-null Provision whose Url is non-empty.
 */
using EmsMobileApp.Model;
using System;
using System.Windows.Input;

namespace EmsMobileApp.ViewModel.Commands
{
    public class ProvisionCommand : ICommand
    {
        ProvisionViewModel ViewModel { get; set; }

        public ProvisionCommand(ProvisionViewModel viewModel)
        {
            ViewModel = viewModel;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            // A null parameter casts to null and disables the command.
            var provision = (Provision)parameter;

            if (provision == null)
            {
                return false;
            }

            // Only emptiness is checked, so any non-empty Url, including whitespace, enables the
            // command.
            if (string.IsNullOrEmpty(provision.Url))
            {
                return false;
            }

            return true;
        }

        public void Execute(object parameter)
        {
            var provision = (Provision)parameter;

            ViewModel.ProvisionServerRequest(provision);
        }
    }
}
