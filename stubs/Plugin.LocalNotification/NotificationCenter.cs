// Stand-in for the Plugin.LocalNotification library, which no registry here serves. It keeps the
// notifications the app shows until they are cancelled, and lets the device stand-in tap one.
using System.Collections.Generic;
using System.Linq;

namespace Plugin.LocalNotification
{
    public delegate void NotificationTappedEventHandler(NotificationTappedEventArgs e);

    public class NotificationTappedEventArgs
    {
        public string Data { get; set; }
    }

    public class NotificationRequest
    {
        public int NotificationId { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string ReturningData { get; set; }
    }

    public class NotificationCenter
    {
        public static NotificationCenter Current { get; } = new NotificationCenter();

        readonly List<NotificationRequest> shown = new List<NotificationRequest>();

        public event NotificationTappedEventHandler NotificationTapped;

        /// <summary>
        /// The notifications on show, oldest first.
        /// </summary>
        public IReadOnlyList<NotificationRequest> Shown
        {
            get { lock (shown) return shown.ToList(); }
        }

        /// <summary>
        /// A request with the id of one on show replaces it, as on the phone.
        /// </summary>
        public void Show(NotificationRequest request)
        {
            lock (shown)
            {
                shown.RemoveAll(n => n.NotificationId == request.NotificationId);
                shown.Add(request);
            }
        }

        public void Cancel(int notificationId)
        {
            lock (shown) shown.RemoveAll(n => n.NotificationId == notificationId);
        }

        /// <summary>
        /// The user taps a notification: it goes away and the app gets its ReturningData.
        /// </summary>
        public void Tap(NotificationRequest request)
        {
            Cancel(request.NotificationId);
            NotificationTapped?.Invoke(new NotificationTappedEventArgs { Data = request.ReturningData });
        }
    }
}
