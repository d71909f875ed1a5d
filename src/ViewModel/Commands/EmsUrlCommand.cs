/*
 * Command that passes the bound EmsSetting to its EmsViewModel's SaveUrls; CanExecute rejects only
 * a null parameter and checks none of the setting's values.
 */
using EmsMobileApp.Model;
using System;
using System.Windows.Input;

namespace EmsMobileApp.ViewModel.Commands
{
    public class EmsUrlCommand : ICommand
    {
        EmsViewModel ViewModel { get; set; }

        public EmsUrlCommand(EmsViewModel viewModel)
        {
            ViewModel = viewModel;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            var emsSetting = (EmsSetting)parameter;

            if (emsSetting == null)
            {
                return false;
            }

            return true;
        }

        public void Execute(object parameter)
        {
            // This is the same cast as in CanExecute, so a null parameter would reach SaveUrls as
            // null.
            var emsSetting = (EmsSetting)parameter;

            ViewModel.SaveUrls(emsSetting);
        }
    }
}
