/*
 * A menu page bound to a MainViewModel. Its settings handler pushes LoginPage onto the navigation
 * of the MainPage given to the constructor, not onto its own.
 */
using System;
using EmsMobileApp.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EmsMobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InfoMenuPage : ContentPage
    {
        private MainPage mainPage;

        public InfoMenuPage(MainPage mainPage)
        {
            InitializeComponent();
            this.mainPage = mainPage;
            BindingContext = new MainViewModel();
        }

        async void OnSettingsClicked(object sender, EventArgs e)
        {
            // Each tap creates a new LoginPage.
            await mainPage.Navigation.PushAsync(new LoginPage());
        }
    }
}
