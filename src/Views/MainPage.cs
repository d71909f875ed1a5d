/*
 * Provides the root tabbed page with four tabs in a fixed order that App's tab indices rely on. It
 * records the type name of the selected tab whenever the selection changes. It asks for
 * confirmation before the back button closes the app. Each time it appears, it sends the user to
 * the settings page if no hub URL is stored, or if an HTTPS test request fails.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace EmsMobileApp.Views
{
    public class MainPage : TabbedPage
    {
        /// <summary>
        /// Holds the type name of the selected tab; starts as the alarm page because that tab is
        /// added first.
        /// </summary>
        public string currentPageName = nameof(AlarmMonitorPage);

        public MainPage()
        {
            // The root page of your application
            Page alarmPage = new AlarmMonitorPage() { Title = "Alarms", IconImageSource = Helpers.Utilities.IsiOS() ? "bellred.png" : "bell_red.png" };
            Page historyPage = new HistoryListPage() { Title = "History", IconImageSource = Helpers.Utilities.IsiOS() ? "historyblue.png" : "history_blue.png" };
            Page scanPage = new ScanPage() { Title = "Device", IconImageSource = Helpers.Utilities.IsiOS() ? "scanblue.png" : "barcodeblue.png" };
            Page infoPage = new InfoMenuPage(this) { Title = "...", IconImageSource = "iconmore.png" };
            // Adding order fixes the indices: 0 alarms, 1 history, 2 scan, 3 info menu.
            this.Children.Add(alarmPage);
            this.Children.Add(historyPage);
            this.Children.Add(scanPage);
            this.Children.Add(infoPage);
        }

        protected override bool OnBackButtonPressed()
        {
            doAlert();
            // Returning true always cancels the default back behaviour; the app closes only if the
            // user answers Yes.
            return true;
        }

        async private void doAlert()
        {
            bool result = await DisplayAlert("Exit", "Do you want to exit the App?", "Yes", "No");
            if (result)
            {
                // Waits 10 ms after the dialog returns before quitting.
                await Task.Delay(10);
                quitApp();
            }
        }

        /// <summary>
        /// This raises the application's sleep lifecycle event, then asks the platform to close the app.
        /// </summary>
        private void quitApp()
        {
            Application.Current.SendSleep();
            Application.Current.Quit();
        }

        protected override void OnAppearing()
        {
            CurrentPageChanged += OnPageChanged;
            base.OnAppearing();

            // Runs without being awaited; the page finishes appearing before the URL check
            // completes.
            Device.InvokeOnMainThreadAsync(async () =>
            {
                await Task.Delay(10);
                // A missing hub URL sends the user straight to settings and skips the SSL check.
                if (Helpers.Utilities.IsEmptyUrl(await Model.EmsSetting.RetrieveHubUrl()))
                {
                    await Navigation.PushAsync(new EmsSettingPage());
                }
                else
                {
                    sslCheck();
                }
            });
        }

        /// <summary>
        /// Only runs for HTTPS configurations: a GET to the mobileConfigTest endpoint whose
        /// response carries an Exception is treated as a certificate problem, and the user is
        /// alerted and sent to settings.
        /// </summary>
        protected async void sslCheck()
        {
            if (Model.EmsConfiguration.IsHttps())
            {
                string url = Model.EmsConfiguration.GetBaseUrl() + "/Api/Values/mobileConfigTest";
                var response = await Helpers.Utilities.DoGet(url);
                if (response.Exception != null)
                {
                    await Device.InvokeOnMainThreadAsync(async () =>
                    {
                        await DisplayAlert("Attention!", "Invalid SSL Certificate detected.\nCannot access EMS Server through HTTPS!", "Ok");
                        await Navigation.PushAsync(new EmsSettingPage());
                    });
                }
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        void OnPageChanged(object sender, EventArgs args)
        {
            // Uses the runtime type name, e.g. "HistoryListPage" when the second tab is selected.
            currentPageName = CurrentPage.GetType().Name;
        }
    }
}
