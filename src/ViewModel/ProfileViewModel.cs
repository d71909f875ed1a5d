/*
 * Backs the password-change screen. Edits to Password and PasswordConfirm rebuild a User that
 * PasswordCommand validates. PasswordChange then submits the new password through the User model
 * and reports the outcome in an alert.
 */
using EmsMobileApp.Model;
using EmsMobileApp.ViewModel.Commands;
using System.ComponentModel;

namespace EmsMobileApp.ViewModel
{
    public class ProfileViewModel : INotifyPropertyChanged
    {
        private User user;

        private string password;

        private string passwordConfirm;

        public PasswordCommand PasswordCommand { get; set; }

        public ProfileViewModel()
        {
            PasswordCommand = new PasswordCommand(this);
            // User starts as the shared App.User, but the first edit to either password field
            // replaces it with a new User holding only the two password values.
            User = App.User;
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
                // Both values are carried into every rebuild, so PasswordCommand always compares
                // the latest pair; for example, typing "a" and then confirming "a" makes the check
                // pass.
                User = new User
                {
                    Password = Password,
                    PasswordConfirm = PasswordConfirm
                };
                OnPropertyChanged(nameof(Password));
            }
        }

        public string PasswordConfirm
        {
            get => passwordConfirm;
            set
            {
                passwordConfirm = value;
                User = new User
                {
                    Password = Password,
                    PasswordConfirm = PasswordConfirm
                };
                OnPropertyChanged(nameof(PasswordConfirm));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public async void PasswordChange(User user)
        {
            // PasswordChange is called on the view model's current User, which after any edit is
            // the rebuilt object, and it receives the parameter's Password.
            if (await User.PasswordChange(user.Password))
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Success", "Password changed", "Close");
            }
            else
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Attention", "Password did not change", "Ok");
            }
        }
    }
}
