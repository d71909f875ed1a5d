/*
 * Keeps one provisioning URL in a local SQLite table and fetches a provisioning response from a
 * server. InitSql adds a row holding Constants.DEFAULT_URL only when the table is empty. Get reads
 * the first row, and Update writes a changed row back by its Id. ProvisionServer does not use the
 * table: it reads the auth code from EmsSetting, calls the provision endpoint and returns an error
 * response instead of throwing.
 */
using EmsMobileApp.Database;
using EmsMobileApp.Helpers;
using Newtonsoft.Json;
using SQLite;
using System;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace EmsMobileApp.Model
{
    public class Provision : BaseDatabase, INotifyPropertyChanged
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        private string url;
        public string Url
        {
            get { return url; }
            set
            {
                url = value;
                OnPropertyChanged(nameof(Url));
            }
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        /// <summary>
        /// Because this is async void, it returns to its caller at the first await, before the
        /// count and the insert finish, so callers cannot wait for the row.
        /// </summary>
        public static async void InitSql()
        {
            var conn = await GetDatabaseConnection<Provision>().ConfigureAwait(false);
            var existing = await conn.Table<Provision>().CountAsync();
            // Only an empty table gets the default row, so repeated calls leave an existing row
            // and its Url untouched.
            if (existing == 0)
            {
                var model = new Provision();
                model.Url = Constants.DEFAULT_URL;
                await AttemptAndRetry(async () => {
                    return await conn.InsertAsync(model).ConfigureAwait(false);
                }, 3);
            }
        }

        public static async Task<int> Update(Provision provision)
        {
            var conn = await GetDatabaseConnection<Provision>().ConfigureAwait(false);
            return await AttemptAndRetry(async () => {
                return await conn.UpdateAsync(provision).ConfigureAwait(false);
            }, 3);
        }

        public static async Task<Provision> Get()
        {
            var conn = await GetDatabaseConnection<Provision>().ConfigureAwait(false);
            return await AttemptAndRetry(async () => {
                return await conn.Table<Provision>().FirstOrDefaultAsync().ConfigureAwait(false);
            }, 3);
        }

        public static async Task<EmsProvisionResponse> ProvisionServer(string provisionUrl)
        {
            // result starts as an empty response so the catch block has an object to mark as
            // failed, even when the failure comes before any request is sent.
            var result = new EmsProvisionResponse();
            try
            {
                var setting = await EmsSetting.Get();
                // If EmsSetting.Get returned null, reading AuthCode throws NullReferenceException,
                // which the catch also reports as a 500 response.
                if(string.IsNullOrEmpty(setting.AuthCode))
                {
                    throw new Exception("AuthCode is not set in EMS Setting");
                }
                var url = Utilities.UrlCombine(provisionUrl, $"/api/provision/?authCode={setting.AuthCode}");
                using (var client = new HttpClient())
                {
                    var response = await client.GetAsync(url);
                    if (!response.IsSuccessStatusCode)
                    {
                        throw new Exception(response.ReasonPhrase);
                    }
                    var contentString = await response.Content.ReadAsStringAsync();
                    if (contentString == null)
                    {
                        throw new Exception();
                    }

                    // The server's JSON replaces result completely, so Code, Message and IsError
                    // come from the server; a parse error leaves the initial empty response for
                    // the catch to fill.
                    result = JsonConvert.DeserializeObject<EmsProvisionResponse>(contentString);
                }
            }
            catch (Exception ex)
            {
                result.Code = "500";
                result.Message = ex.Message;
                result.IsError = true;
            }
            return result;
        }
    }
}
