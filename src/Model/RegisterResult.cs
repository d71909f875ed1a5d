/*
 * Registers this mobile client's device id with the server configured in the local EmsSetting row
 * and reports the outcome as a code, message and error flag. RegisterResult carries the same three
 * fields but has no behaviour here.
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
    public class RegisterResult
    {
        public string Code { get; set; }
        public string Message { get; set; }
        public bool IsError { get; set; }
    }

    public class EmsRegister
    {
        public bool IsError { get; set; }
        public string Code { get; set; }
        public string Message { get; set; }

        /// <summary>
        /// The reply must be a JSON array, and its first element becomes the result; a JSON null
        /// makes FirstOrDefault throw. Any failure returns the fresh instance with Code "500",
        /// IsError true and the exception message, so a reply of [] yields Message "Empty answer".
        /// </summary>
        public static async Task<EmsRegister> RegisterMobileClient(string uuid)
        {
            var result = new EmsRegister();

            using (var conn = new SQLiteConnection(App.DatabaseLocation, true))
            {
                try
                {
                    conn.CreateTable<EmsSetting>();

                    var url = Utilities.UrlCombine(conn.Table<EmsSetting>().FirstOrDefault().UrlRegisterClient, "?uuid=" + uuid);
                    using (HttpClient client = new HttpClient())
                    {
                        var response = await client.GetAsync(url);
                        if (!response.IsSuccessStatusCode) { throw new Exception(response.ReasonPhrase); }

                        var contentString = await response.Content.ReadAsStringAsync();
                        if (contentString == null) { throw new Exception(); }

                        // An empty array gives null from FirstOrDefault, which is reported as an
                        // error below.
                        result = JsonConvert.DeserializeObject<List<EmsRegister>>(contentString).FirstOrDefault() ?? throw new Exception("Empty answer");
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
