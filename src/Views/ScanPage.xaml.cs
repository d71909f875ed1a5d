/*
 * Scan page bound to one InfoScanViewModel. UpdateSettings forwards an NFC tag id to it, so
 * outside code reaches the view model through the page.
 */
using EmsMobileApp.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EmsMobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScanPage : ContentPage
    {
        private InfoScanViewModel viewModel;

        public ScanPage()
        {
            InitializeComponent();
            viewModel = new InfoScanViewModel();
            BindingContext = viewModel;
        }

        public void UpdateSettings(string nfcTagId)
        {
            viewModel.UpdateSettings(nfcTagId);
        }
    }
}
