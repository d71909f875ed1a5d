/*
 * Always-executable command that ignores its parameter and calls Get on the HistoryListViewModel
 * it was built with, so every invocation runs that method again.
 */
using EmsMobileApp.Model;
using System;
using System.Windows.Input;

namespace EmsMobileApp.ViewModel.Commands
{
    public class HistoryListCommand : ICommand
    {
        HistoryListViewModel ViewModel { get; set; }

        public HistoryListCommand(HistoryListViewModel viewModel)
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
