/*
 * Backs the EMS settings page, which has ten bound properties: Id, AuthCode, RepeatAlertInterval
 * and seven URLs. UpdateSettings copies the stored EmsSetting into them, and their setters keep
 * EmsSetting rebuilt for the Save command. SaveUrls stores the setting it is given and, on
 * success, calls App.ReConnectSignalR. RegisterClient sends this device's App.MyId to the server.
 * All results are shown as alerts on the current main page.
 */
using EmsMobileApp.Model;
using EmsMobileApp.ViewModel.Commands;
using System.ComponentModel;
using Xamarin.Forms;

namespace EmsMobileApp.ViewModel
{
    public class EmsViewModel : INotifyPropertyChanged
    {
        private EmsSetting emsSetting;

        private int id;

        private string authCode;

        private int repeatAlertInterval;

        private string urlHub;

        private string urlRegisterClient;

        private string urlScan;

        private string urlRegister;

        private string urlCancelAlarm;

        private string urlMonitorAlarm;

        private string urlMonitorHistory;

        public EmsUrlCommand EmsUrlCommand { get; set; }

        public RegisterClientCommand RegisterClientCommand { get; set; }

        public EmsViewModel()
        {
            EmsUrlCommand = new EmsUrlCommand(this);
            RegisterClientCommand = new RegisterClientCommand(this);
            // An empty setting gives bindings to EmsSetting an object before UpdateSettings fills
            // in the stored values.
            EmsSetting = new EmsSetting();
        }

        /// <summary>
        /// This is the same id that RegisterClient sends; it is read-only and raises no change
        /// notice.
        /// </summary>
        public string MobileClientUuid => App.MyId;

        public EmsSetting EmsSetting
        {
            get => emsSetting;
            set
            {
                emsSetting = value;
                OnPropertyChanged(nameof(EmsSetting));
            }
        }

        public int Id
        {
            get => id;
            set
            {
                id = value;
                RebuildEmsSetting();
                OnPropertyChanged(nameof(Id));
            }
        }

        public string AuthCode
        {
            get => authCode;
            set
            {
                authCode = value;
                RebuildEmsSetting();
                OnPropertyChanged(nameof(AuthCode));
            }
        }

        /// <summary>
        /// Counts seconds: the alarm sync notifies a stored alarm again once its DateUpdated plus
        /// this value has passed, so 300 repeats a notice five minutes after the last one.
        /// </summary>
        public int RepeatAlertInterval
        {
            get => repeatAlertInterval;
            set
            {
                repeatAlertInterval = value;
                RebuildEmsSetting();
                OnPropertyChanged(nameof(RepeatAlertInterval));
            }
        }

        /// <summary>
        /// EmsConfiguration parses the stored value as an absolute URI for IsHttps and GetBaseUrl,
        /// so a relative or malformed entry gives it no URI.
        /// </summary>
        public string UrlHub
        {
            get => urlHub;
            set
            {
                urlHub = value;
                RebuildEmsSetting();
                OnPropertyChanged(nameof(UrlHub));
            }
        }

        public string UrlRegisterClient
        {
            get => urlRegisterClient;
            set
            {
                urlRegisterClient = value;
                RebuildEmsSetting();
                OnPropertyChanged(nameof(UrlRegisterClient));
            }
        }

        public string UrlScan
        {
            get => urlScan;
            set
            {
                urlScan = value;
                RebuildEmsSetting();
                OnPropertyChanged(nameof(UrlScan));
            }
        }

        public string UrlRegister
        {
            get => urlRegister;
            set
            {
                urlRegister = value;
                RebuildEmsSetting();
                OnPropertyChanged(nameof(UrlRegister));
            }
        }

        public string UrlCancelAlarm
        {
            get => urlCancelAlarm;
            set
            {
                urlCancelAlarm = value;
                RebuildEmsSetting();
                OnPropertyChanged(nameof(UrlCancelAlarm));
            }
        }

        public string UrlMonitorAlarm
        {
            get => urlMonitorAlarm;
            set
            {
                urlMonitorAlarm = value;
                RebuildEmsSetting();
                OnPropertyChanged(nameof(UrlMonitorAlarm));
            }
        }

        public string UrlMonitorHistory
        {
            get => urlMonitorHistory;
            set
            {
                urlMonitorHistory = value;
                RebuildEmsSetting();
                OnPropertyChanged(nameof(UrlMonitorHistory));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// With no subscriber nothing is raised; otherwise every subscriber gets the property's
        /// name.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Every setter rebuilds EmsSetting from all fields, so the Save button's parameter always
        /// carries the current values.
        /// </summary>
        private void RebuildEmsSetting()
        {
            // The object is filled from the properties, which return the backing fields, so it
            // always matches what the page shows.
            EmsSetting = new EmsSetting
            {
                Id = Id,
                AuthCode = AuthCode,
                RepeatAlertInterval = RepeatAlertInterval,
                UrlHub = UrlHub,
                UrlRegisterClient = UrlRegisterClient,
                UrlScan = UrlScan,
                UrlRegister = UrlRegister,
                UrlCancelAlarm = UrlCancelAlarm,
                UrlMonitorAlarm = UrlMonitorAlarm,
                UrlMonitorHistory = UrlMonitorHistory
            };
        }

        /// <summary>
        /// Ten setter calls mean ten rebuilds and ten EmsSetting notices; until the last one, the
        /// bound setting mixes loaded and older values.
        /// </summary>
        public async void UpdateSettings()
        {
            // The Model prefix selects the EmsSetting type rather than this class's property of
            // the same name.
            var setting = await Model.EmsSetting.Get();

            Id = setting.Id;
            AuthCode = setting.AuthCode;
            RepeatAlertInterval = setting.RepeatAlertInterval;
            UrlHub = setting.UrlHub;
            UrlRegisterClient = setting.UrlRegisterClient;
            UrlScan = setting.UrlScan;
            UrlRegister = setting.UrlRegister;
            UrlCancelAlarm = setting.UrlCancelAlarm;
            UrlMonitorAlarm = setting.UrlMonitorAlarm;
            UrlMonitorHistory = setting.UrlMonitorHistory;
        }

        public async void SaveUrls(EmsSetting setting)
        {
            // Update's count above zero counts as saved; otherwise an alert says so and the
            // connection is left as it was.
            if (await Model.EmsSetting.Update(setting) > 0)
            {
                await Application.Current.MainPage.DisplayAlert("Success", "EMS settings saved", "Close");
                // Runs only after a successful save, once the success alert has been dismissed,
                // since DisplayAlert completes on dismissal.
                App.ReConnectSignalR();
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert("Attention", "EMS settings were not saved", "Ok");
            }
        }

        public async void RegisterClient()
        {
            // Sends App.MyId, the same value the page shows as MobileClientUuid.
            var result = await EmsRegister.RegisterMobileClient(App.MyId);

            await Application.Current.MainPage.DisplayAlert(result.IsError ? "Attention" : "Success", result.Message, "Ok");
        }
    }
}
