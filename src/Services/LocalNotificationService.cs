/*
 * Handles taps on local notifications by showing the page named in the notification's data. For
 * "HistoryListPage" or "AlarmMonitorPage", the matching list is refreshed if that page is already
 * current. Otherwise a new MainPage is pushed and its history or alarm tab is selected. Any other
 * data value is ignored.
 */
using System;
using EmsMobileApp.Helpers;
using EmsMobileApp.Views;
using Plugin.LocalNotification;
using Xamarin.Forms;

namespace EmsMobileApp.Services
{
    public class LocalNotificationService : ILocalNotificationService
    {

        public LocalNotificationService()
        {
        }

        public async void OnLocalNotificationTapped(NotificationTappedEventArgs e)
        {
            var data = e.Data;
            switch (data)
            {
                case "HistoryListPage":
                    if (Utilities.IsCurrentPage("HistoryListPage"))
                    {
                        Utilities.UpdateCurrentHistoryList();
                    }
                    else
                    {
                        // The pushed MainPage becomes the navigation stack's current page, which
                        // the next line reads back in order to choose the tab.
                        await Application.Current.MainPage.Navigation.PushAsync(new MainPage());
                        var mainPage = (Application.Current.MainPage as NavigationPage).CurrentPage as MainPage;
                        mainPage.CurrentPage = mainPage.Children[App.MAIN_PAGE_TAB_HISTORY];
                    }
                    break;

                case "AlarmMonitorPage":
                    
                    if (Utilities.IsCurrentPage("AlarmMonitorPage"))
                    {
                        Utilities.UpdateCurrentAlarmList();
                    }
                    else
                    {
                        await Application.Current.MainPage.Navigation.PushAsync(new MainPage());
                        var mainPage = (Application.Current.MainPage as NavigationPage).CurrentPage as MainPage;
                        mainPage.CurrentPage = mainPage.Children[App.MAIN_PAGE_TAB_ALARM];
                    }
                    break;
            }
        }
    }
}
