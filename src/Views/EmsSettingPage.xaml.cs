/*
 * Settings page that creates its own EmsViewModel as the binding context and calls its
 * UpdateSettings each time the page is shown.
 */
using EmsMobileApp.ViewModel;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EmsMobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EmsSettingPage : ContentPage
    {
		private EmsViewModel viewModel;

		public EmsSettingPage()
        {
            InitializeComponent();

			// Built once in the constructor, so the same instance serves every later appearance of
			// this page.
			viewModel = new EmsViewModel();
			BindingContext = viewModel;
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			viewModel.UpdateSettings();
		}
	}
}
