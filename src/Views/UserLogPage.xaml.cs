/*
 * Log page. The constructor fills the filter choices from LogTypeFilter.GetFilterList before
 * setting the binding context, and each appearance refreshes the log-enable state and then the
 * list.
 */
using System.Collections.ObjectModel;
using EmsMobileApp.Model;
using EmsMobileApp.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EmsMobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserLogPage : ContentPage
    {
        private UserLogViewModel viewModel;

        public UserLogPage()
        {
            InitializeComponent();
            viewModel = new UserLogViewModel();
            // A LogTypeFilter built with null and 0 serves here only to call GetFilterList.
            viewModel.FilterList = new ObservableCollection<LogTypeFilter>(new LogTypeFilter(null, 0).GetFilterList());
            BindingContext = viewModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            viewModel.UpdateLogEnable();
            viewModel.UpdateList();
        }
    }
}
