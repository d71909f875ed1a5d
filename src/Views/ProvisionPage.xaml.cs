/*
 * Provision page that keeps one ProvisionViewModel and reloads its setting each time the page
 * appears, including on return from a page pushed over it.
 */
using EmsMobileApp.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EmsMobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProvisionPage : ContentPage
    {
        private ProvisionViewModel viewModel;

        public ProvisionPage()
        {
            InitializeComponent();
            viewModel = new ProvisionViewModel();
            BindingContext = viewModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            viewModel.UpdateSetting();
        }
    }
}
