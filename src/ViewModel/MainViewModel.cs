/*
 * Backs the info menu: ActionsCommand calls ActionsPage, which pushes a new ActionsPage onto the
 * current main page's navigation.
 */
using EmsMobileApp.ViewModel.Commands;
using EmsMobileApp.Views;
using Xamarin.Forms;

namespace EmsMobileApp.ViewModel
{
    public class MainViewModel
    {
        public ActionsCommand ActionsCommand { get; set; }

        public MainViewModel()
        {
            ActionsCommand = new ActionsCommand(this);
        }

        public async void ActionsPage()
        {
            await Application.Current.MainPage.Navigation.PushAsync(new ActionsPage());
        }
    }
}
