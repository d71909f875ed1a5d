/*
 * Looks up what an NFC tag is attached to, such as location, patient, equipment and last alarm. It
 * sends the tag id to a server and deserializes the JSON reply into this class.
 */
using EmsMobileApp.Helpers;
using Newtonsoft.Json;
using SQLite;
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;

namespace EmsMobileApp.Model
{
    public class InfoScan
    {
        public bool IsError { get; set; }
        public string Code { get; set; }
        public string Message { get; set; }
        public string Facility { get; set; }
        public string Floor { get; set; }
        public string Department { get; set; }
        public string Room { get; set; }
        public string Bed { get; set; }
        public string Patient { get; set; }
        public string Equipment { get; set; }
        public string LastAlarm { get; set; }
        public string ImageUrl { get; set; }

        /// <summary>
        /// Builds the URL from the scan URL and auth code in the local EmsSetting row plus
        /// App.MyId. Failures are not thrown; they come back on the fresh instance with Code "500",
        /// IsError true and the exception message. A successful reply replaces that instance
        /// entirely, so its IsError and Code come from the JSON.
        /// </summary>
        public static async Task<InfoScan> Scan(string nfcTagId)
        {
            var result = new InfoScan();

            using (var conn = new SQLiteConnection(App.DatabaseLocation, true))
            {
                try
                {
                    conn.CreateTable<EmsSetting>();
                    var emsSetting = conn.Table<EmsSetting>().FirstOrDefault();

                    var url = Utilities.UrlCombine(emsSetting.UrlScan,
                        "?authCode=" + emsSetting.AuthCode +
                        "&nfcTag=" + nfcTagId +
                        "&uuid=" + App.MyId);


                    using (HttpClient client = new HttpClient())
                    {
                        var response = await client.GetAsync(url);
                        if (!response.IsSuccessStatusCode) { throw new Exception(response.ReasonPhrase); }

                        var contentString = await response.Content.ReadAsStringAsync();
                        if (contentString == null) { throw new Exception(); }

                        result = JsonConvert.DeserializeObject<InfoScan>(contentString);
                    }

                }
                catch (Exception e)
                {
                    result.Code = "500";
                    result.Message = e.Message;
                    result.IsError = true;
                }

            }

            return result;
        }
    }
}
