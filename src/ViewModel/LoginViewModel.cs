/*
 * Backs the login screen. The Password property feeds a User object that LoginCommand checks, and
 * Login verifies that password through the User model before opening UserHomePage.
 */
using EmsMobileApp.Model;
using EmsMobileApp.ViewModel.Commands;
using EmsMobileApp.Views;
using System.ComponentModel;
using Xamarin.Forms;

namespace EmsMobileApp.ViewModel
{
    public class LoginViewModel : INotifyPropertyChanged
    {
        private User user;

        private string password;

        public LoginCommand LoginCommand { get; set; }

        public LoginViewModel()
        {
            LoginCommand = new LoginCommand(this);
            User = new User();
        }
        public User User
        {
            get => user;
            set
            {
                user = value;
                OnPropertyChanged(nameof(User));
            }
        }

        public string Password
        {
            get => password;
            set
            {
                password = value;
                // Each edit replaces User with a new object holding only the password, so any
                // other values on the previous User are dropped.
                User = new User
                {
                    Password = Password
                };
                OnPropertyChanged(nameof(Password));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public async void Login()
        {
            // The password is read from the view model's current User, not from the command
            // parameter; a false result shows an alert and stays on the page.
            if (await User.Login(User.Password))
            {
                await Application.Current.MainPage.Navigation.PushAsync(new UserHomePage());
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert("Attention", "Password is incorrect", "Ok");
            }
        }


        public void Clear()
        {
            // Going through the setter also replaces User with one whose Password is null, which
            // disables LoginCommand for it.
            Password = null;
        }
    }
}
