/*
 * Settings home page. Each button handler pushes a new instance of its settings page onto this
 * page's navigation stack, so every visit starts from a freshly built page rather than one kept
 * from earlier.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EmsMobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserHomePage : ContentPage
    {
        public UserHomePage()
        {
            InitializeComponent();
        }

        async void OnEmsClicked(object sender, EventArgs e) => await Navigation.PushAsync(new EmsSettingPage());

        async void OnProvisionClicked(object sender, EventArgs e) => await Navigation.PushAsync(new ProvisionPage());

        async void OnCardClicked(object sender, EventArgs e) => await Navigation.PushAsync(new EmployeeSettingPage());

        async void OnProfileClicked(object sender, EventArgs e) => await Navigation.PushAsync(new ProfilePage());

        /// <summary>
        /// UserLogPage builds its filter choices in its constructor and loads the logs on
        /// appearing, so the push alone fills the page.
        /// </summary>
        async void OnLogClicked(object sender, EventArgs e) => await Navigation.PushAsync(new UserLogPage());

        async void OnActionSetupClicked(object sender, EventArgs e) => await Navigation.PushAsync(new ActionSetupPage());
    }
}
