/*
 * Contract for handling a tap on a local notification raised through Plugin.LocalNotification.
 */
using Plugin.LocalNotification;
using Xamarin.Forms;

namespace EmsMobileApp.Services
{
    public interface ILocalNotificationService
    {
        void OnLocalNotificationTapped(NotificationTappedEventArgs e);
    }
}
