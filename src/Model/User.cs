/*
 * Stores the app's local password in a SQLite table, and checks or changes it. InitSql adds one
 * row only when the table is empty, with Password and PasswordConfirm both set to
 * Constants.DEFAULT_USER_PASSWORD. Login looks for a row whose Password equals the input, and
 * PasswordChange rewrites the first row's Password. On success both methods store the matched or
 * saved row in App.User and return true; otherwise they return false.
 */
using EmsMobileApp.Database;
using EmsMobileApp.Helpers;
using SQLite;
using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace EmsMobileApp.Model
{
    public class User : BaseDatabase, INotifyPropertyChanged
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        private string password;
        public string Password
        {
            get { return password; }
            set
            {
                password = value;
                OnPropertyChanged(nameof(Password));
            }
        }

        private string passwordConfirm;
        public string PasswordConfirm
        {
            get { return passwordConfirm; }
            set
            {
                passwordConfirm = value;
                OnPropertyChanged(nameof(PasswordConfirm));
            }
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        /// <summary>
        /// Because this is async void, it returns at its first await, so callers cannot wait for
        /// the default row to be written.
        /// </summary>
        public static async void InitSql()
        {
            var conn = await GetDatabaseConnection<User>().ConfigureAwait(false);
            var existing = await conn.Table<User>().CountAsync();
            if (existing == 0)
            {
                var model = new User();
                model.Password = Constants.DEFAULT_USER_PASSWORD;
                model.PasswordConfirm = Constants.DEFAULT_USER_PASSWORD;
                await AttemptAndRetry(async () => {
                    return await conn.InsertAsync(model).ConfigureAwait(false);
                }, 3);
            }
        }

        public static async Task<int> Update(User user)
        {
            var conn = await GetDatabaseConnection<User>().ConfigureAwait(false);
            return await AttemptAndRetry(async () => {
                return await conn.UpdateAsync(user).ConfigureAwait(false);
            }, 3);
        }

        public static async Task<bool> Login(string password)
        {
            // Null or empty input is rejected before any database access, so a stored empty
            // password can never be matched by Login.
            if (string.IsNullOrEmpty(password))
            {
                return false;
            }
            var conn = await GetDatabaseConnection<User>().ConfigureAwait(false);
            var user = await AttemptAndRetry(async () => {
                // sqlite-net translates this lambda into a SQL equality test on the Password
                // column; when several rows match, the first one returned is used.
                return await conn.Table<User>().Where(r => r.Password == password).FirstOrDefaultAsync().ConfigureAwait(false);
            }, 3);

            if (user != null)
            {
                App.User = user;
                return true;
            }
            else
            {
                return false;
            }
        }

        public static async Task<bool> PasswordChange(string password)
        {
            if (string.IsNullOrEmpty(password))
            {
                return false;
            }
            var conn = await GetDatabaseConnection<User>().ConfigureAwait(false);
            var user = await AttemptAndRetry(async () => {
                // Only the first row is changed, and its PasswordConfirm keeps its old value
                // because only Password is assigned below.
                return await conn.Table<User>().FirstOrDefaultAsync().ConfigureAwait(false);
            }, 3);

            if (user != null)
            {
                user.Password = password;
                var save = await AttemptAndRetry(async () => {
                    return await conn.UpdateAsync(user).ConfigureAwait(false);
                }, 3);

                // UpdateAsync returns the number of rows it updated, so 0 means no row had this
                // Id, and App.User is left as it was.
                if (save > 0)
                {
                    App.User = user;
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }

        }
    }
}
