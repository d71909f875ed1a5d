/*
 * Keeps a single local SQLite row holding the monitor id assigned to this device. InitSql creates
 * that row with a null id when the table is empty. GetMonitorMobileClientInfo later asks the
 * server for the id and writes it into the row through Get and Update, and VerifyMonitor checks an
 * id against it. Every query goes through BaseDatabase's shared connection and retry wrapper.
 */
using EmsMobileApp.Converters;
using EmsMobileApp.Database;
using EmsMobileApp.Helpers;
using Newtonsoft.Json;
using SQLite;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace EmsMobileApp.Model
{
    public class MonitorInfo : BaseDatabase
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int? MonitorId { get; set; }

        public static async void InitSql()
        {
            var conn = await GetDatabaseConnection<MonitorInfo>().ConfigureAwait(false);
            // Inserting only when the table is empty keeps it at one row. Because the method is
            // async void, callers cannot await its completion.
            if (await conn.Table<MonitorInfo>().CountAsync() == 0)
            {
                // Need to insert the info
                var info = new MonitorInfo();
                info.MonitorId = null;
                await AttemptAndRetry(async () => await conn.InsertAsync(info).ConfigureAwait(false));
            }
        }

        public static async Task<int> Update(MonitorInfo info)
        {
            var conn = await GetDatabaseConnection<MonitorInfo>().ConfigureAwait(false);
            // The row is matched by the Id primary key, and the result is the count of rows
            // changed.
            return await AttemptAndRetry(async () => await conn.UpdateAsync(info).ConfigureAwait(false));
        }

        public static async Task<bool> VerifyMonitor(int monitor)
        {
            var conn = await GetDatabaseConnection<MonitorInfo>().ConfigureAwait(false);
            int n = await AttemptAndRetry(async () => await
                conn.Table<MonitorInfo>().Where(r => r.MonitorId == monitor).CountAsync().ConfigureAwait(false));

            // True when the stored MonitorId equals monitor; a null stored id never matches.
            return (n > 0);
        }

        public static async Task<MonitorInfo> Get()
        {
            var conn = await GetDatabaseConnection<MonitorInfo>().ConfigureAwait(false);
            // Returns the first row, or null before InitSql has inserted one.
            return await AttemptAndRetry(async () => await conn.Table<MonitorInfo>().FirstOrDefaultAsync().ConfigureAwait(false));
        }

        public class MonitorInfoResponse
        {
            public string Code { get; set; }
            public string Message { get; set; }
            public bool IsError { get; set; }
            public int? MonitorId { get; set; }
        }

        public static async void GetMonitorMobileClientInfo()
        {
            var result = new MonitorInfoResponse();
            try
            {
                var s = await EmsSetting.Get();
                var provision = await Provision.Get();

                // Dont do anything if we don't have a provision
                if (!string.IsNullOrEmpty(provision.Url) && !string.IsNullOrEmpty(s.AuthCode))
                {
                    // send request
                    var requestUrl = Utilities.UrlCombine(provision.Url,
                        $"/api/mobileclientinfo?authCode={s.AuthCode}&uuid={App.MyId}");
                    using var client = new HttpClient();
                    var response = await client.GetAsync(requestUrl);
                    if (!response.IsSuccessStatusCode)
                        throw new Exception(response.ReasonPhrase);
                    var json = await response.Content.ReadAsStringAsync();
                    if (json is null)
                        throw new Exception();
                    // The converter lets IsError arrive as text such as "yes" or "0".
                    result = JsonConvert.DeserializeObject<MonitorInfoResponse>(json, new BooleanJsonConverter());
                    if (result != null)
                    {
                        if (!result.IsError)
                        {
                            // save it
                            var info = await Get();
                            // A null MonitorId from the server overwrites any stored id.
                            info.MonitorId = result.MonitorId;
                            await Update(info);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return;
        }
    }
}
