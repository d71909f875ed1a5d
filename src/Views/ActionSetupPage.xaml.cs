/*
 * Creates its own view model and binds the page to it, then refills the actions list with the
 * items the view model returns asynchronously each time the page appears.
 */
using EmsMobileApp.ViewModel;
using Plugin.LocalNotification;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EmsMobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActionSetupPage : ContentPage
    {
        ActionSetupViewModel ViewModel;
        public ActionSetupPage()
        {
            InitializeComponent();
            ViewModel = new ActionSetupViewModel();

            BindingContext = ViewModel;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // The list is rebuilt on every appearance, not just the first, so returning to this
            // page picks up changed actions.
            actionsListView.ItemsSource = await ViewModel.UpdateActionButtons();
        }
    }
}
