/*
 * Command that is always executable and, whatever parameter it receives, asks the MainViewModel
 * passed to its constructor to run ActionsPage.
 */
using System;
using System.Windows.Input;

namespace EmsMobileApp.ViewModel.Commands
{
    public class ActionsCommand : ICommand
    {
        MainViewModel ViewModel;

        public ActionsCommand(MainViewModel viewModel)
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
            ViewModel.ActionsPage();
        }
    }
}
