/*
 * Backs the user log screen: it loads, filters and clears stored log entries and keeps a
 * log-enabled switch in step with the LogEnable model. Id and IsLogEnabled rebuild LogEnable, and
 * every write to IsLogEnabled also saves it through ToggleEnableLog. Clear, Filter, UpdateList and
 * UpdateLogEnable each catch their own exceptions and show the message in an alert.
 */
using EmsMobileApp.Model;
using EmsMobileApp.ViewModel.Commands;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;

namespace EmsMobileApp.ViewModel
{
    public class UserLogViewModel : INotifyPropertyChanged
    {
        private LogEnable logEnable;

        private int id;

        private bool isLogEnabled;

        private ObservableCollection<LogTypeFilter> filterList;

        /// <summary>
        /// Nothing in this class reads it; Filter takes its filter as a parameter instead.
        /// </summary>
        private LogTypeFilter selectedFilter;

        /// <summary>
        /// A plain List raises no events for added or removed items, so Clear and UpdateList
        /// replace it as a whole, which raises the Logs notification.
        /// </summary>
        private List<Log> logs;

        public UserLogFilterCommand UserLogFilterCommand { get; set; }

        public UserLogClearCommand UserLogClearCommand { get; set; }

        public UserLogRefreshCommand UserLogRefreshCommand { get; set; }


        /// <summary>
        /// Creates the three commands bound to this instance and starts with an empty LogEnable;
        /// nothing is loaded until UpdateLogEnable or UpdateList is called.
        /// </summary>
        public UserLogViewModel()
        {
            UserLogFilterCommand = new UserLogFilterCommand(this);
            UserLogClearCommand = new UserLogClearCommand(this);
            UserLogRefreshCommand = new UserLogRefreshCommand(this);
            LogEnable = new LogEnable();
        }

        /// <summary>
        /// gets LogEnable from Model
        /// </summary>
        public LogEnable LogEnable
        {
            get => logEnable;
            set
            {
                logEnable = value;
                OnPropertyChanged(nameof(LogEnable));
            }
        }

        /// <summary>
        /// gets Log Id from Model
        /// </summary>
        public int Id
        {
            get => id;
            set
            {
                id = value;
                // Changing Id rebuilds LogEnable but, unlike IsLogEnabled, does not save it.
                LogEnable = new LogEnable
                {
                    Id = Id,
                    IsLogEnabled = IsLogEnabled
                };
                OnPropertyChanged(nameof(Id));
            }
        }

        /// <summary>
        /// gets IsLogEnabled from Model
        /// </summary>
        public bool IsLogEnabled
        {
            get => isLogEnabled;
            set
            {
                isLogEnabled = value;
                LogEnable = new LogEnable
                {
                    Id = Id,
                    IsLogEnabled = IsLogEnabled
                };
                OnPropertyChanged(nameof(IsLogEnabled));
                // Every write saves, including the one made by UpdateLogEnable, so loading the
                // stored flag writes that same value straight back; the save starts after the
                // notification and is not awaited.
                ToggleEnableLog();
            }
        }

        /// <summary>
        /// gets Log Filter List from the Model
        /// </summary>
        public ObservableCollection<LogTypeFilter> FilterList
        {
            get => filterList;
            set
            {
                filterList = value;
                OnPropertyChanged(nameof(FilterList));
            }
        }

        /// <summary>
        /// gets Selected Filter from the Model
        /// </summary>
        public LogTypeFilter SelectedFilter
        {
            get => selectedFilter;
            set
            {
                selectedFilter = value;
                OnPropertyChanged(nameof(SelectedFilter));
            }
        }

        /// <summary>
        /// gets the Log List from Model
        /// </summary>
        public List<Log> Logs
        {
            get => logs;
            set
            {
                logs = value;
                OnPropertyChanged(nameof(Logs));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Clear Logs in the device
        /// </summary>
        public async void Clear()
        {
            try
            {
                // Clean returns a count; for example, 12 shows "Log cleaned, 12" and empties the
                // list, while 0 or less shows the failure alert and keeps the list.
                var logResult = await Model.Log.Clean();
                if (logResult > 0)
                {
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Success", $"Log cleaned, {logResult}", "Close");
                    // The list is emptied only after the alert closes, since DisplayAlert is
                    // awaited.
                    Logs = new List<Log>();
                }
                else
                {
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Attention", "Log not cleaned", "Ok");
                }

            }
            catch (System.Exception ex)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Attention", $"Something went wrong, {ex.Message}", "Ok");
            }
        }

        /// <summary>
        /// Filter Logs in the device
        /// </summary>
        public async Task<List<Log>> Filter(LogTypeFilter filter)
        {
            // This empty list is what the exception path returns, while a null from FilterLogType
            // is passed back as null after the alert.
            var result = new List<Log>();
            try
            {
                // The result is returned rather than stored in Logs, so the caller decides what to
                // show.
                result = await Model.Log.FilterLogType(filter);

                if (result == null)
                {
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Attention", "Cannot get logs", "Ok");
                }

            }
            catch (System.Exception ex)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Attention", $"Something went wrong, {ex.Message}", "Ok");
            }

            return result;
        }

        /// <summary>
        /// Update Logs from device Log
        /// </summary>
        public async void UpdateList()
        {
            var result = new List<Log>();
            try
            {
                result = await Model.Log.List();

                // A null result raises the alert and is still assigned to Logs, leaving the list
                // null; an exception instead leaves Logs unchanged.
                if (result == null)
                {
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Attention", "Cannot get logs", "Ok");
                }

                Logs = result;
            }
            catch (System.Exception ex)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Attention", $"Something went wrong, {ex.Message}", "Ok");
            }
        }

        /// <summary>
        /// Update LogEnable from Model
        /// </summary>
        public async void UpdateLogEnable()
        {
            try
            {
                var result = await Model.LogEnable.Get();

                // Id is set before IsLogEnabled so that the LogEnable saved by the IsLogEnabled
                // setter already carries the loaded Id.
                if (result != null)
                {
                    Id = result.Id;
                    IsLogEnabled = result.IsLogEnabled;
                }
                else
                {
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Attention", "Cannot get enable log flag", "Ok");
                }
            }
            catch (System.Exception ex)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Attention", $"Something went wrong, {ex.Message}", "Ok");
            }
        }

        private async void ToggleEnableLog()
        {
            // Saves the LogEnable that the setter has just rebuilt, as it stands.
            var result = await Model.LogEnable.Update(LogEnable);

            // A result of zero or less is treated as a failed save, and the switch is flipped back
            // to its previous value without saving again.
            if (result <= 0)
            {
                // Only the field is flipped, so LogEnable keeps the value that failed to save
                // until the next rebuild.
                isLogEnabled = !isLogEnabled;
                OnPropertyChanged(nameof(IsLogEnabled));
            }
        }
    }
}
