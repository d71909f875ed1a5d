/*
 * Binds a page to one ActionExecuteViewModel created in the constructor, and refills the actions
 * list from that view model whenever the page appears.
 */
using EmsMobileApp.Model;
using EmsMobileApp.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EmsMobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActionsPage : ContentPage
    {
        ActionExecuteViewModel ViewModel;
        public ActionsPage()
        {
            InitializeComponent();
            ViewModel = new ActionExecuteViewModel();
            this.BindingContext = ViewModel;

        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();

            // Runs on every appearance, so returning to this page rebuilds the list rather than
            // keeping the earlier items.
            this.actionsListView.ItemsSource = await ViewModel.UpdateActionButtons();

        }
    }
}
