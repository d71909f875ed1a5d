/*
 * Keeps two settings records in SQLite: EmployeeSetting holds the employee card id, and EmsSetting
 * holds the server URLs, auth code and alert interval. Each type is used as one stored row:
 * InitSql seeds a default row when the table is empty, Get reads the first row, and Update writes
 * a row back by its primary key, with every database call passed through AttemptAndRetry.
 * RegisterEmployeeCard reads the stored EmsSetting to build a registration request and turns the
 * server's JSON reply, or any failure, into a RegisterResult. Most property setters raise
 * PropertyChanged so bound views refresh.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using EmsMobileApp.Database;
using EmsMobileApp.Helpers;
using SQLite;
using Xamarin.Forms;

namespace EmsMobileApp.Model
{
    public class EmployeeSetting : BaseDatabase, INotifyPropertyChanged
    {
        /// <summary>
        /// sqlite-net fills Id on insert and UpdateAsync finds the row by it, so an object passed
        /// to Update must keep the Id it was read with; a new object has Id 0 and matches no row.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        string cardId;
        public string CardId
        {
            get { return cardId; }
            set
            {
                cardId = value;
                OnPropertyChanged(nameof(CardId));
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
        /// Seeds one row with the default card id only when the table is empty, so calling it again
        /// leaves an existing row alone. Being async void, it can't be awaited, so a Get issued
        /// right after may still see an empty table and return null.
        /// </summary>
        public static async void InitSql()
        {

            var conn = await GetDatabaseConnection<EmployeeSetting>().ConfigureAwait(false);
            var count = await conn.Table<EmployeeSetting>().CountAsync();
            if (count == 0)
            {
                var setting = new EmployeeSetting()
                {
                    CardId = Constants.DEFAULT_EMPLOYEE_CARD
                };

                await AttemptAndRetry(async () => await conn.InsertAsync(setting).ConfigureAwait(false));
            }
        }

        /// <summary>
        /// Writes every column of setting to the row with the same Id and returns how many rows
        /// changed, which is 0 when no row has that Id.
        /// </summary>
        public async static Task<int> Update(EmployeeSetting setting)
        {
            var conn = await GetDatabaseConnection<EmployeeSetting>().ConfigureAwait(false);
            return await AttemptAndRetry(async () => await conn.UpdateAsync(setting).ConfigureAwait(false));
        }

        /// <summary>
        /// Returns the first stored row, or null if none has been inserted yet.
        /// </summary>
        public async static Task<EmployeeSetting> Get()
        {
            var conn = await GetDatabaseConnection<EmployeeSetting>().ConfigureAwait(false);
            return await AttemptAndRetry(async () => await conn.Table<EmployeeSetting>().FirstOrDefaultAsync().ConfigureAwait(false));
        }

        /// <summary>
        /// The stored EmsSetting supplies the base URL and auth code, and cardId and App.MyId are
        /// added as query parameters. Exceptions inside the try are caught, so failures come back
        /// to the caller as a result rather than a throw.
        /// </summary>
        public static async Task<RegisterResult> RegisterEmployeeCard(string cardId)
        {
            
            var res = new RegisterResult();
            try
            {
                // If no EmsSetting row exists, Get returns null and the next line throws
                // NullReferenceException, which the catch turns into an error result.
                var setting = await EmsSetting.Get();
                string url = setting.UrlRegister;
                url = Utilities.UrlCombine(url, "?authCode=" + setting.AuthCode + "&cardId=" + cardId + "&uuid=" + App.MyId);
                using (HttpClient client = new HttpClient())
                {
                    var responseResult = await client.GetAsync(url);

                    // A non-success status, e.g. 404, becomes an exception carrying the reason
                    // phrase, so it lands in the error result below.
                    if (!responseResult.IsSuccessStatusCode)
                    {
                        throw new Exception(responseResult.ReasonPhrase);
                    }
                    var response = await responseResult.Content.ReadAsStringAsync();
                    if (response == null)
                    {
                        throw new Exception();
                    }
                    // The server answers with a JSON array, and only its first element is used; an
                    // empty array is an error.
                    res = JsonConvert.DeserializeObject<List<RegisterResult>>(response).FirstOrDefault() ?? throw new Exception("Empty answer");
                }

            }
            catch (Exception ex)
            {
                // Network, status and JSON failures are all reported with code "500" and the
                // exception's message; res is still the empty instance here because it is only
                // assigned as the last step of the try.
                res.Code = "500";
                res.Message = ex.Message;
                res.IsError = true;
            }

            return res;
        }
    }


    public class EmsSetting : BaseDatabase, INotifyPropertyChanged
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        string authCode;
        int repeatAlertInterval;
        string notificationSound;
        string urlHub;
        string urlRegisterClient;
        string urlScan;
        string urlRegister;
        string urlCancelAlarm;
        string urlMonitorAlarm;
        string urlMonitorHistory;
        DateTimeOffset createdAt;
        public string AuthCode
        {
            get { return authCode; }
            set
            {
                authCode = value;
                OnPropertyChanged(nameof(AuthCode));
            }
        }

        /// <summary>
        /// RepeatAlertInterval, NotificationSound and CreatedAt don't raise PropertyChanged, so
        /// views bound to them won't refresh when they change.
        /// </summary>
        public int RepeatAlertInterval
        {
            get { return repeatAlertInterval; }
            set
            {
                repeatAlertInterval = value;
            }
        }

        public string NotificationSound
        {
            get { return notificationSound; }
            set
            {
                notificationSound = value;
            }
        }

        public string UrlHub
        {
            get { return urlHub; }
            set
            {
                urlHub = value;
                OnPropertyChanged(nameof(UrlHub));
            }
        }

        public string UrlRegisterClient
        {
            get { return urlRegisterClient; }
            set
            {
                urlRegisterClient = value;
                OnPropertyChanged(nameof(UrlRegisterClient));
            }
        }

        public string UrlScan
        {
            get { return urlScan; }
            set
            {
                urlScan = value;
                OnPropertyChanged(nameof(UrlScan));
            }
        }

        public string UrlRegister
        {
            get { return urlRegister; }
            set
            {
                urlRegister = value;
                OnPropertyChanged(nameof(UrlRegister));
            }
        }

        public string UrlCancelAlarm
        {
            get { return urlCancelAlarm; }
            set
            {
                urlCancelAlarm = value;
                OnPropertyChanged(nameof(UrlCancelAlarm));
            }
        }

        public string UrlMonitorAlarm
        {
            get { return urlMonitorAlarm; }
            set
            {
                urlMonitorAlarm = value;
                OnPropertyChanged(nameof(UrlMonitorAlarm));
            }
        }

        public string UrlMonitorHistory
        {
            get { return urlMonitorHistory; }
            set
            {
                urlMonitorHistory = value;
                OnPropertyChanged(nameof(UrlMonitorHistory));
            }
        }

        public DateTimeOffset CreatedAt
        {
            get => createdAt;
            set
            {
                createdAt = value;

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
        /// Seeds one row only when the table is empty, pointing all seven URLs at the same default;
        /// NotificationSound and CreatedAt keep their type defaults (null and default
        /// DateTimeOffset). Like the other InitSql, it can't be awaited.
        /// </summary>
        public static async void InitSql()
        {

            var conn = await GetDatabaseConnection<EmsSetting>().ConfigureAwait(false);
            var count = await conn.Table<EmsSetting>().CountAsync();
            if (count == 0)
            {
                var setting = new EmsSetting()
                {
                    UrlHub = Constants.DEFAULT_URL,
                    UrlRegister = Constants.DEFAULT_URL,
                    UrlCancelAlarm = Constants.DEFAULT_URL,
                    UrlMonitorAlarm = Constants.DEFAULT_URL,
                    UrlMonitorHistory = Constants.DEFAULT_URL,
                    UrlScan = Constants.DEFAULT_URL,
                    UrlRegisterClient = Constants.DEFAULT_URL,
                    AuthCode = Constants.DEFAULT_EMS_AUTH_CODE,
                    RepeatAlertInterval = Constants.DEFAULT_REPEAT_ALERT_INTERVAL_SECONDS
                };

                await AttemptAndRetry(async () => await conn.InsertAsync(setting).ConfigureAwait(false));
            }
        }

        public async static Task<int> Update(EmsSetting setting)
        {
            // A non-positive interval, e.g. 0 or -5, is replaced by the default before saving, and
            // the change is made on the caller's object too.
            if (setting.RepeatAlertInterval <= 0)
            {
                setting.RepeatAlertInterval = Constants.DEFAULT_REPEAT_ALERT_INTERVAL_SECONDS;
            }
            var conn = await GetDatabaseConnection<EmsSetting>().ConfigureAwait(false);
            return await AttemptAndRetry(async () => await conn.UpdateAsync(setting).ConfigureAwait(false));
        }

        public async static Task<EmsSetting> Get()
        {
            var conn = await GetDatabaseConnection<EmsSetting>().ConfigureAwait(false);
            return await AttemptAndRetry(async () => await conn.Table<EmsSetting>().FirstOrDefaultAsync().ConfigureAwait(false));
        }

        /// <summary>
        /// Reads the row directly and yields null rather than throwing when no row exists.
        /// </summary>
        public async static Task<string> RetrieveHubUrl()
        {
            var conn = await GetDatabaseConnection<EmsSetting>().ConfigureAwait(false);
            var setting = await AttemptAndRetry(async () => await conn.Table<EmsSetting>().FirstOrDefaultAsync().ConfigureAwait(false));
            return setting?.UrlHub;
        }

        /// <summary>
        /// Copies the provisioned URLs and interval onto the stored row, so its Id, AuthCode,
        /// NotificationSound and CreatedAt are kept, and saving current means the update finds the
        /// row even if the provisioned object has no Id. The row must exist: if Get returns null
        /// the first assignment throws NullReferenceException.
        /// </summary>
        public async static Task<int> UpdateFromProvisioning(EmsSetting setting)
        {
            var current = await Get();
            current.UrlCancelAlarm = setting.UrlCancelAlarm;
            current.UrlHub = setting.UrlHub;
            current.UrlMonitorAlarm = setting.UrlMonitorAlarm;
            current.UrlMonitorHistory = setting.UrlMonitorHistory;
            current.UrlRegister = setting.UrlRegister;
            current.UrlRegisterClient = setting.UrlRegisterClient;
            current.UrlScan = setting.UrlScan;
            // This also writes the default into the incoming setting; Update clamps again, so
            // current ends up with a positive interval either way.
            if (setting.RepeatAlertInterval <= 0)
            {
                setting.RepeatAlertInterval = Constants.DEFAULT_REPEAT_ALERT_INTERVAL_SECONDS;
            }
            current.RepeatAlertInterval = setting.RepeatAlertInterval;
            return await Update(current);

        }
    }
}
