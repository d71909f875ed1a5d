/*
 * Login page for the settings area: it keeps one LoginViewModel as its binding context and clears
 * it every time the page appears.
 */
using EmsMobileApp.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EmsMobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        private LoginViewModel viewModel;

        public LoginPage()
        {
            InitializeComponent();
            viewModel = new LoginViewModel();
            BindingContext = viewModel;
        }

        /// <summary>
        /// This also runs on first display, so the view model is cleared before the page is first
        /// seen.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Coming back from the settings asks for the password again.
            viewModel.Clear();
        }
    }
}
