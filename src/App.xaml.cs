/*
 * Holds app-wide static state (the user, a persisted device id, the hub URL, notification ids and
 * tab indices) and wires start-up. The constructor sets the navigation root, initialises each
 * model's SQL storage, loads or creates the device id, and starts the hub URL lookup and
 * connection without awaiting it. It then resolves the hub and notification services from
 * ServiceProvider, so ServiceProvider must be assigned before App is constructed. Later, static
 * helpers route a scanned tag to the scan tab or to CancelAlarmScan and refresh the visible list.
 * Other helpers jump back to the alarm tab or reconnect the hub, and any exception is shown to the
 * user as an alert.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter;
using EmsMobileApp.Model;
using EmsMobileApp.Services;
using EmsMobileApp.Views;
using Plugin.LocalNotification;

namespace EmsMobileApp
{
    public partial class App : Application
    {
        public static string DatabaseLocation = string.Empty;
        public static User User = new User();
        public static string MyId = "";

        /// <summary>
        /// Numeric ids for notification kinds, kept distinct so each kind has its own value.
        /// </summary>
        public static int NOTIFICATION_ALARM = 102;
        public static int NOTIFICATION_HISTORY = 101;
        public static int NOTIFICATION_SCAN = 100;

        /// <summary>
        /// Indices into MainPage.Children, which adds tabs in the order alarms, history, scan page,
        /// info menu; these casts depend on that order.
        /// </summary>
        public static int MAIN_PAGE_TAB_ALARM = 0;
        public static int MAIN_PAGE_TAB_HISTORY = 1;
        public static int MAIN_PAGE_TAB_INFO = 2;

        /// <summary>
        /// Filled from EmsSetting.RetrieveHubUrl by GetSignalRUrl and ReConnectSignalR; stays empty
        /// until the first lookup finishes.
        /// </summary>
        public static string SignalRUrl = "";

        public static IServiceProvider ServiceProvider { get; set; }

        static IHubEmsConnectionService _hubConnectionService;        
        static ILocalNotificationService _localNotificationService;

        public App()
        {
            InitializeComponent();

            MainPage = new NavigationPage(new MainPage());

            User.InitSql();
            EmsSetting.InitSql();
            EmployeeSetting.InitSql();
            Provision.InitSql();
            MonitorInfo.InitSql();
            ActionButton.InitSql();
            LogEnable.InitSql();

            // The id is created once and stored under "my_id", so later launches reuse the same
            // value instead of generating a new one.
            MyId = Preferences.Get("my_id", String.Empty);
            if (String.IsNullOrEmpty(MyId))
            {
                MyId = Guid.NewGuid().ToString();
                Preferences.Set("my_id", MyId);
            }

            MonitorInfo.GetMonitorMobileClientInfo();
            GetSignalRUrl();

            _hubConnectionService = ServiceProvider.GetService<IHubEmsConnectionService>();
            _localNotificationService = ServiceProvider.GetService<ILocalNotificationService>();
            // Taps on local notifications are routed to the notification service for the app's
            // lifetime.
            NotificationCenter.Current.NotificationTapped += _localNotificationService.OnLocalNotificationTapped;

        }

        public static async Task DisplayAlertAsync(String tag)
        {
            try
            {
                // When the scan page is showing, the tag only updates its settings and no cancel
                // scan is made; the update is marshalled to the main thread because it touches UI.
                if (Helpers.Utilities.IsCurrentPage("ScanPage"))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        NavigationPage n = Application.Current.MainPage as NavigationPage;
                        MainPage m = n.CurrentPage as MainPage;
                        // Index 2 (MAIN_PAGE_TAB_INFO) is where MainPage adds the ScanPage, so the
                        // cast finds it there.
                        ScanPage s = m.Children[MAIN_PAGE_TAB_INFO] as ScanPage;
                        s.UpdateSettings(tag);
                    });
                }
                else
                {
                    // Otherwise the tag goes to CancelAlarmScan, then whichever list page is
                    // current is refreshed; other pages get no refresh.
                    CancelAlarmScan.Scan(tag);

                    if (Helpers.Utilities.IsCurrentPage("AlarmMonitorPage"))
                    {
                        Helpers.Utilities.UpdateCurrentAlarmList();
                    }
                    else if (Helpers.Utilities.IsCurrentPage("HistoryListPage"))
                    {
                        Helpers.Utilities.UpdateCurrentHistoryList();
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors from the UI update are not caught here because it runs later on the main
                // thread; only synchronous failures reach this alert.
                await Device.InvokeOnMainThreadAsync(async () =>
                {
                    await Application.Current.MainPage.DisplayAlert("Attention", ex.Message, "Ok");
                });
            }
        }

        public static async void DisplayMainAlarmPage()
        {
            try
            {
                // Clears any pushed pages first so the tabbed MainPage becomes CurrentPage before
                // its alarm tab (index 0) is selected.
                await Application.Current.MainPage.Navigation.PopToRootAsync();

                NavigationPage n = Application.Current.MainPage as NavigationPage;
                MainPage m = n.CurrentPage as MainPage;
                m.CurrentPage = m.Children[MAIN_PAGE_TAB_ALARM];
            }
            catch (Exception ex)
            {
                await Device.InvokeOnMainThreadAsync(async () =>
                {
                    await Application.Current.MainPage.DisplayAlert("Attention", ex.Message, "Ok");
                });
            }
        }

        protected override async void OnStart()
        {
            base.OnStart();

            // Handle when your app starts
            AppCenter.Start($"android={{Your Android App secret here}};" +
                 $"uwp={{Your UWP App secret here}};" +
                 $"ios={{Your iOS App secret here}}",
                    typeof(Analytics), typeof(Crashes));

            // The key is written before the welcome alert, so the alert appears only while the key
            // is absent.
            if (!Application.Current.Properties.ContainsKey("FirstUse"))
            {
                Application.Current.Properties["FirstUse"] = false;

                await Device.InvokeOnMainThreadAsync(async () =>
                {
                    await Application.Current.MainPage.DisplayAlert("Welcome to EMS Mobile!",
                                                                "Default password for the Settings Page is '123456'.\n\nMake sure to perform Provision Request on the Settings Page.",
                                                                "Ok");
                });
            }
        }

        public static async void GetSignalRUrl()
        {
            SignalRUrl = await EmsSetting.RetrieveHubUrl();
            // No connection is attempted while the hub URL is empty.
            if (!String.IsNullOrEmpty(SignalRUrl))
            {
                await _hubConnectionService.ConnectToSignalR(false);
            }
        }

        public static async void ReConnectSignalR()
        {
            SignalRUrl = await EmsSetting.RetrieveHubUrl();
            // Unlike GetSignalRUrl, this calls ConnectToSignalR with true even when the URL comes
            // back empty.
            await _hubConnectionService.ConnectToSignalR(true);
        }
    }
}
