/*
 * Command that lets its EmployeeViewModel save a card, but only for a non-null EmployeeSetting
 * whose CardId is non-empty.
 */
using EmsMobileApp.Model;
using System;
using System.Windows.Input;

namespace EmsMobileApp.ViewModel.Commands
{
    public class CardCommand : ICommand
    {
        EmployeeViewModel ViewModel { get; set; }

        public CardCommand(EmployeeViewModel viewModel)
        {
            ViewModel = viewModel;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            // A null parameter casts to null and yields false; an object of any other type makes
            // this cast throw.
            var setting = (EmployeeSetting)parameter;

            if (setting == null)
            {
                return false;
            }
            if (string.IsNullOrEmpty(setting.CardId))
            {
                return false;
            }

            return true;
        }

        public void Execute(object parameter)
        {
            // Execute does not repeat the CardId check, so the setting reaches SaveCard exactly as
            // given.
            var employeeSetting = (EmployeeSetting)parameter;

            ViewModel.SaveCard(employeeSetting);

        }
    }
}
