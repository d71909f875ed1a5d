/*
 * Page that creates one EmployeeViewModel as its binding source and refreshes that view model's
 * settings each time the page comes on screen.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using EmsMobileApp.ViewModel;

namespace EmsMobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EmployeeSettingPage : ContentPage
    {
        private EmployeeViewModel viewModel;
        public EmployeeSettingPage()
        {
            InitializeComponent();
            viewModel = new EmployeeViewModel();
            BindingContext = viewModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on each appearance, not only the first, so settings reload whenever the page is
            // shown again.
            viewModel.UpdateSettings();
        }
    }
}
