using SQLite;
using System;
using System.Linq;

namespace EmsMobileApp.Model
{
    /// <summary>
    /// Reads the server's address from the stored hub URL.
    /// </summary>
    public class EmsConfiguration
    {
        static Uri HubUri()
        {
            using (var conn = new SQLiteConnection(App.DatabaseLocation, true))
            {
                conn.CreateTable<EmsSetting>();
                Uri.TryCreate(conn.Table<EmsSetting>().FirstOrDefault()?.UrlHub, UriKind.Absolute, out Uri uri);
                return uri;
            }
        }

        public static bool IsHttps()
        {
            return HubUri()?.Scheme == Uri.UriSchemeHttps;
        }

        /// <summary>
        /// Scheme, host and port of the hub URL, e.g. "https://ems.local:8443".
        /// </summary>
        public static string GetBaseUrl()
        {
            return HubUri().GetLeftPart(UriPartial.Authority);
        }
    }
}
