/*
 * Resolves the history view model from the app's service provider, makes it the binding context,
 * and fills the list view from it. Each time the page appears, it reloads the list and then
 * cancels the history notification. UpdateList reloads the list without touching notifications.
 */
using System;

using Plugin.LocalNotification;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using EmsMobileApp.ViewModel;

namespace EmsMobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HistoryListPage : ContentPage
    {
        private IHistoryListViewModel viewModel;

        public HistoryListPage()
        {
            InitializeComponent();

            // The list is filled from this same object.
            viewModel = App.ServiceProvider.GetService<IHistoryListViewModel>();
            BindingContext = viewModel;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing(); 
                
            try
            {
                historyListView.ItemsSource = await viewModel.FetchHistoryList();
                // This runs only after the fetch succeeds, so a failed load leaves the history
                // notification showing and the earlier items in place.
                NotificationCenter.Current.Cancel(App.NOTIFICATION_HISTORY);
            }
            catch(Exception ex)
            {
            }
        }

        public async void UpdateList()
        {
            try
            {
                historyListView.ItemsSource = await viewModel.FetchHistoryList();
            }
            catch (Exception ex)
            {
            }
        }
    }
}
