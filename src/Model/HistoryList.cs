/*
 * Loads the alarm history for a device id from a server and gives each entry display strings built
 * from its fields. Get reads the history URL from the local EmsSetting row, sends one GET with the
 * uuid, and deserializes a JSON array of entries. Title, BodyActive and BodyResponse are
 * recomputed on each read and are not stored.
 */
using EmsMobileApp.Helpers;
using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;

namespace EmsMobileApp.Model
{
    public class HistoryList
    {
        public string Code { get; set; }
        public string Message { get; set; }
        public bool IsError { get; set; }
        public int Id { get; set; }
        public string DepartmentName { get; set; }
        public string Floor { get; set; }
        public string Room { get; set; }
        public string Bed { get; set; }
        public string DeviceName { get; set; }
        public string ControlName { get; set; }
        public string ControlImageFile { get; set; }
        public string ControlBackgroundColor { get; set; }
        public string DeviceImage { get; set; }
        public string DateOn { get; set; }
        public string DateOff { get; set; }
        public string DateOnShortFormat { get; set; }
        public string DateOffShortFormat { get; set; }
        public int DateDif { get; set; }
        public int FacilityId { get; set; }
        public string BedString { get; set; }
        public string ResponseTime { get; set; }
        public string ElapsedTime { get; set; }

        /// <summary>
        /// Empty unless ControlName is set; each later part is added only when present. ControlName
        /// "Call", DepartmentName "ICU", Floor "3", Room "12" and BedString "Bed A" give "Call -
        /// ICU LEVEL 3 ROOM 12 Bed A". ControlName "Call" alone gives "Call -".
        /// </summary>
        public string Title
        {
            get
            {
                var title = "";

                if (!string.IsNullOrEmpty(ControlName))
                {
                    title += ControlName + " -";
                    if (!string.IsNullOrEmpty(DepartmentName)) { title += " " + DepartmentName; }
                    if (!string.IsNullOrEmpty(Floor)) { title += " LEVEL " + Floor; }
                    if (!string.IsNullOrEmpty(Room)) { title += " ROOM " + Room; }
                    if (!string.IsNullOrEmpty(BedString)) { title += " " + BedString; }
                }
                return title;
            }
        }

        /// <summary>
        /// Empty unless DateOnShortFormat is set. On "10:00" with off "10:05" reads "Active: 10:00
        /// - 10:05"; without an off time it reads "Active: 10:00".
        /// </summary>
        public string BodyActive
        {
            get
            {
                var body = "";
                if (!string.IsNullOrEmpty(DateOnShortFormat))
                {
                    body += "Active: " + DateOnShortFormat;
                    if (!string.IsNullOrEmpty(DateOffShortFormat)) { body += " - " + DateOffShortFormat; }
                }
                return body;
            }
        }
        /// <summary>
        /// Empty when ResponseTime is missing, otherwise prefixed with "Response: ".
        /// </summary>
        public string BodyResponse
        {
            get
            {
                var body = "";
                if (!string.IsNullOrEmpty(ResponseTime))
                {
                    body += "Response: " + ResponseTime;
                }
                return body;
            }
        }

        /// <summary>
        /// Failures are not thrown. A missing EmsSetting row, a non-success status or malformed
        /// JSON returns a list holding one entry with Code "500", IsError true and the exception
        /// message. Callers check the first entry's IsError to tell a failure from real history.
        /// </summary>
        public static async Task<List<HistoryList>> Get(string uuid)
        {
            var result = new List<HistoryList>();

            using (var conn = new SQLiteConnection(App.DatabaseLocation, true))
            {
                try
                {
                    conn.CreateTable<EmsSetting>();

                    var url = Utilities.UrlCombine(conn.Table<EmsSetting>().FirstOrDefault().UrlMonitorHistory, "?uuid=" + uuid);

                    using (HttpClient client = new HttpClient())
                    {
                        var response = await client.GetAsync(url);
                        if (!response.IsSuccessStatusCode) { throw new Exception(response.ReasonPhrase); }

                        var contentString = await response.Content.ReadAsStringAsync();
                        if (contentString == null) { throw new Exception(); }

                        result = JsonConvert.DeserializeObject<List<HistoryList>>(contentString);

                    }
                }
                catch (Exception e)
                {
                    var model = new HistoryList { Code = "500", Message = e.Message, IsError = true };
                    result.Add(model);
                }

            }

            return result;
        }



    }
}
