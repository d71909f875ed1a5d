/*
 * Always-executable command that ignores its parameter and calls Get on the AlarmMonitorViewModel
 * it was built with; CanExecute returns true for every parameter, including null.
 */
using System;
using System.Windows.Input;

namespace EmsMobileApp.ViewModel.Commands
{
    public class AlarmMonitorCommand : ICommand
    {
        AlarmMonitorViewModel ViewModel { get; set; }

        public AlarmMonitorCommand(AlarmMonitorViewModel viewModel)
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
            ViewModel.Get();

        }
    }
}
