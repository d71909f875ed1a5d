/*
 * Page code-behind that resolves its view model from the app's service provider, binds to it, and
 * reloads the alarm list view from FetchAlarmList whenever the page appears or UpdateList is
 * called.
 */
using System;
using EmsMobileApp.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EmsMobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlarmMonitorPage : ContentPage
    {
        private IAlarmMonitorViewModel viewModel;

        public AlarmMonitorPage()
        {
            InitializeComponent();
            viewModel = App.ServiceProvider.GetService<IAlarmMonitorViewModel>();
            BindingContext = viewModel;

        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                // If the fetch throws, the empty catch discards the exception and the list keeps
                // its earlier items.
                alarmListView.ItemsSource = await viewModel.FetchAlarmList();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Refreshes on demand, with the same fetch and the same silent failure handling as
        /// OnAppearing.
        /// </summary>
        public async void UpdateList()
        {
            try
            {
                alarmListView.ItemsSource = await viewModel.FetchAlarmList();
            }
            catch (Exception)
            {
            }
        }
    }
}
