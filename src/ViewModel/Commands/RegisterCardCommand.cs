/*
 * Always-executable command that casts its parameter to EmployeeSetting and passes it to
 * EmployeeViewModel.RegisterCard.
 */
using EmsMobileApp.Model;
using System;
using System.Windows.Input;

namespace EmsMobileApp.ViewModel.Commands
{
    public class RegisterCardCommand : ICommand
    {
        EmployeeViewModel ViewModel { get; set; }

        public RegisterCardCommand(EmployeeViewModel viewModel)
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
            // Unlike CardCommand, no CardId check comes before this, so a null or empty setting
            // reaches RegisterCard as given.
            var employeeSetting = (EmployeeSetting)parameter;

            ViewModel.RegisterCard(employeeSetting);

        }
    }
}
