/*
 * Static helpers shared across the app: joining and validating URLs, checking which page is shown,
 * and refreshing the alarm and history tabs of MainPage on the UI thread. It also copies embedded
 * resources to disk, checks the platform, and runs a simple HTTP GET that returns either the
 * response or the exception.
 */
using EmsMobileApp.Views;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace EmsMobileApp.Helpers
{
    public class Utilities
    {
        public static string UrlCombine(string url1, string url2)
        {
            if (url1.Length == 0)
            {
                return url2;
            }

            if (url2.Length == 0)
            {
                return url1;
            }

            url1 = url1.TrimEnd('/', '\\');
            url2 = url2.TrimStart('/', '\\');

            return string.Format("{0}/{1}", url1, url2);
        }

        public static bool ValidHttpURL(string s, out Uri resultURI)
        {
            if (!Regex.IsMatch(s, @"^https?:\/\/", RegexOptions.IgnoreCase))
            {
                s = "http://" + s;
            }

            if (Uri.TryCreate(s, UriKind.Absolute, out resultURI))
            {
                return (resultURI.Scheme == Uri.UriSchemeHttp || resultURI.Scheme == Uri.UriSchemeHttps);
            }
            return false;
        }


        public static bool IsCurrentPage(string page)
        {
            var navigationPage = Application.Current.MainPage as NavigationPage;

            // When MainPage is shown, the match is made against its currentPageName. Otherwise the
            // string form of the root page, or of the page on top of the navigation stack, is
            // searched.
            if (Application.Current.MainPage is MainPage ||
                navigationPage.CurrentPage is MainPage)
            {
                return (navigationPage.CurrentPage as MainPage).currentPageName.Contains(page);
            }

            return Application.Current.MainPage.ToString().Contains(page) ||
                    navigationPage.CurrentPage.ToString().Contains(page);
        }


        public static void UpdateCurrentAlarmList()
        {
            // The tab is looked up on the calling thread by the App.MAIN_PAGE_TAB_ALARM index;
            // only the UpdateList call is marshalled to the main thread.
            var page = (Application.Current.MainPage as NavigationPage).CurrentPage as MainPage;
            var alarmPage = page.Children[App.MAIN_PAGE_TAB_ALARM] as AlarmMonitorPage;

            Device.BeginInvokeOnMainThread(() =>
            {
                alarmPage.UpdateList();
            });
        }

        public static void UpdateCurrentHistoryList()
        {
            var page = (Application.Current.MainPage as NavigationPage).CurrentPage as MainPage;
            // Same pattern as the alarm tab, using the App.MAIN_PAGE_TAB_HISTORY index.
            var historyPage = page.Children[App.MAIN_PAGE_TAB_HISTORY] as HistoryListPage;

            Device.BeginInvokeOnMainThread(() =>
            {
                historyPage.UpdateList();
            });
        }


        public static void ExtractSaveResource(string filename, string location)
        {
            // The manifest resource name also serves as the output file name under location. A
            // missing resource writes nothing, and File.Create overwrites an existing file.
            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(filename))
            {
                if (stream != null)
                {
                    using (var fileStream = File.Create(System.IO.Path.Combine(location, filename)))
                    {
                        stream.CopyTo(fileStream);
                    }
                }
            }
        }
        public static bool IsiOS()
        {
            return Device.RuntimePlatform == Device.iOS;
        }

        /// <summary>
        /// Exception holds what the GET threw, and is null whenever the server answered.
        /// </summary>
        public static async Task<(HttpResponseMessage Response, Exception Exception)> DoGet(string url)
        {
            try
            {
                // A new client is created for each call. A non-success status still comes back as
                // a response rather than an exception, so callers must check it.
                using (HttpClient client = new HttpClient())
                {
                    return (await client.GetAsync(url), null);
                }
            }
            catch (Exception e)
            {
                return (null, e);
            }
        }

        /// <summary>
        /// Null, empty, or the bare Constants.DEFAULT_URL placeholder all count as no URL.
        /// </summary>
        public static bool IsEmptyUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
                return true;

            if (url.Equals(Constants.DEFAULT_URL))
                return true;

            return false;
        }
    }
}
