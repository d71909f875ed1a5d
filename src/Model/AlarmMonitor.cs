/*
 * Represents an alarm both as a row in the local SQLite table and as an item in the JSON list
 * returned by the monitor-alarm web endpoint. Static methods wrap insert, update, delete, list and
 * lookup in AttemptAndRetry over a connection from BaseDatabase; Insert and Update first stamp
 * DateUpdated in UTC. Exists and Get(AlarmMonitor) share one match rule for finding a stored copy
 * of an incoming alarm. Get(string) downloads the alarms for a device uuid and reports failure as
 * an error item in the returned list. Title, Body and BuildAlarmMessage build display text from
 * the location and patient fields.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using EmsMobileApp.Database;
using EmsMobileApp.Helpers;
using Newtonsoft.Json;
using SQLite;

namespace EmsMobileApp.Model
{
    public class AlarmMonitor : BaseDatabase
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        
        public string DepartmentName { get; set; }
        
        public string Floor { get; set; }
        
        public string Room { get; set; }
        
        public string Bed { get; set; }
        
        public string DeviceName { get; set; }
        
        public string BeaconName { get; set; }
        
        public string PatientName { get; set; }
        
        public string ControlName { get; set; }
        
        public string ControlImageFile { get; set; }
        
        public string ControlBackgroundColor { get; set; }
        
        public string DeviceImage { get; set; }
        
        public string DateOn { get; set; }
        
        public string DateOnShortFormat { get; set; }
        
        public int DateDif { get; set; }
        
        public int FacilityId { get; set; }
        
        public string BedString { get; set; }
        
        public string ResponseTime { get; set; }
        
        public string ElapsedTime { get; set; }
        
        public DateTime DateUpdated { get; set; }
        
        /// <summary>
        /// Code, Message and IsError are not stored in SQLite. Get(string) fills them on a single
        /// error item when the download fails.
        /// </summary>
        [Ignore]
        public string Code { get; set; }
        
        [Ignore]
        public string Message { get; set; }
        
        [Ignore]
        public bool IsError { get; set; }

        /// <summary>
        /// Title stays empty unless ControlName is set, and each other part is appended only when
        /// non-empty. Example: ControlName "Call", DepartmentName "ICU", Floor "2", Room "12" and
        /// BedString "B" give "Call - ICU LEVEL 2 ROOM 12 B"; with only ControlName "Call" the
        /// result is "Call -".
        /// </summary>
        [NotMapped]
        public string Title
        {
            get
            {
                var title = "";
                if(string.IsNullOrEmpty(ControlName) is false)
                {
                    title += $"{ControlName} -";
                    if (string.IsNullOrEmpty(DepartmentName) is false)
                    {
                        title += $" {DepartmentName}";
                    }
                    if (string.IsNullOrEmpty(Floor) is false)
                    {
                        title += $" LEVEL {Floor}";
                    }
                    if (string.IsNullOrEmpty(Room) is false)
                    {
                        title += $" ROOM {Room}";
                    }
                    if (string.IsNullOrEmpty(BedString) is false)
                    {
                        title += $" {BedString}";
                    }
                    if (string.IsNullOrEmpty(PatientName) is false)
                    {
                        title += $" PATIENT {PatientName}";
                    }
                }

                return title;
            }
        }

        /// <summary>
        /// Body is "Active: " followed by DateOnShortFormat, or empty when that field is null or
        /// empty.
        /// </summary>
        [NotMapped]
        public string Body
        {
            get
            {
                var body = "";
                if (string.IsNullOrEmpty(DateOnShortFormat) is false)
                {
                    body += $"Active: {DateOnShortFormat}";
                }

                return body;
            }
        }

        /// <summary>
        /// Returns the new row's Id, which sqlite-net writes back into the AutoIncrement key of the
        /// inserted object, or 0 when no row was inserted.
        /// </summary>
        public static async Task<int> Insert(AlarmMonitor alarm)
        {
            alarm.DateUpdated = DateTime.UtcNow;

            SQLiteAsyncConnection conn = await GetDatabaseConnection<AlarmMonitor>().ConfigureAwait(false);
            int result = await AttemptAndRetry(async () => await conn.InsertAsync(alarm).ConfigureAwait(false), 3);

            if (result > 0)
            {
                return alarm.Id;
            }

            return 0;
        }

        public static async Task<int> Delete(AlarmMonitor alarm)
        {
            SQLiteAsyncConnection conn = await GetDatabaseConnection<AlarmMonitor>().ConfigureAwait(false);
            return await AttemptAndRetry(async () => await conn.DeleteAsync(alarm).ConfigureAwait(false), 3);
        }

        public static async Task<int> Update(AlarmMonitor alarm)
        {
            alarm.DateUpdated = DateTime.UtcNow;

            SQLiteAsyncConnection conn = await GetDatabaseConnection<AlarmMonitor>().ConfigureAwait(false);
            return await AttemptAndRetry(async () => await conn.UpdateAsync(alarm).ConfigureAwait(false), 3);
        }

        public static async Task<List<AlarmMonitor>> List()
        {
            SQLiteAsyncConnection conn = await GetDatabaseConnection<AlarmMonitor>().ConfigureAwait(false);

            return await AttemptAndRetry(async () => await conn.Table<AlarmMonitor>().ToListAsync().ConfigureAwait(false), 3);
        }

        /// <summary>
        /// This match rule is shared with Get(AlarmMonitor). ControlName, DateOn and FacilityId
        /// must be equal. BeaconName, DeviceName, Floor and DepartmentName count only when set on
        /// the probe alarm; a null there matches any stored value. Room, Bed and PatientName play
        /// no part.
        /// </summary>
        public static async Task<bool> Exists(AlarmMonitor alarm)
        {
            SQLiteAsyncConnection conn = await GetDatabaseConnection<AlarmMonitor>().ConfigureAwait(false);

            return await AttemptAndRetry(
                async() => await conn.Table<AlarmMonitor>().CountAsync(
                    r => (r.BeaconName == alarm.BeaconName || alarm.BeaconName == null) &&
                    (r.DeviceName == alarm.DeviceName || alarm.DeviceName == null) &&
                    r.ControlName == alarm.ControlName &&
                    r.DateOn == alarm.DateOn &&
                    r.FacilityId == alarm.FacilityId &&
                    (r.Floor == alarm.Floor || alarm.Floor == null) &&
                    (r.DepartmentName == alarm.DepartmentName || alarm.DepartmentName == null)
                    ).ConfigureAwait(false),
                3) > 0;
        }

        /// <summary>
        /// Uses the same match rule as Exists and returns the first matching row, or null when none
        /// matches.
        /// </summary>
        public static async Task<AlarmMonitor> Get(AlarmMonitor alarm)
        {
            SQLiteAsyncConnection conn = await GetDatabaseConnection<AlarmMonitor>().ConfigureAwait(false);

            return await AttemptAndRetry(
                async () => await conn.Table<AlarmMonitor>().Where(
                    r => (r.BeaconName == alarm.BeaconName || alarm.BeaconName == null) &&
                    (r.DeviceName == alarm.DeviceName || alarm.DeviceName == null) &&
                    r.ControlName == alarm.ControlName &&
                    r.DateOn == alarm.DateOn &&
                    r.FacilityId == alarm.FacilityId &&
                    (r.Floor == alarm.Floor || alarm.Floor == null) &&
                    (r.DepartmentName == alarm.DepartmentName || alarm.DepartmentName == null)
                    ).FirstOrDefaultAsync().ConfigureAwait(false),
                3);
        }

        /// <summary>
        /// The endpoint comes from EmsSetting.UrlMonitorAlarm with the uuid appended as a query
        /// string. A non-success status is turned into an exception carrying the reason phrase, so
        /// that failure also takes the catch path.
        /// </summary>
        public static async Task<List<AlarmMonitor>> Get(string uuid)
        {
            var result = new List<AlarmMonitor>();

            try
            {
                var setting = await EmsSetting.Get();
                var url = Utilities.UrlCombine(setting.UrlMonitorAlarm, $"?uuid={uuid}");
                using (HttpClient client = new HttpClient())
                {
                    var response = await client.GetAsync(url);
                    if (response.IsSuccessStatusCode is false)
                    {
                        throw new Exception(response.ReasonPhrase);
                    }

                    var content = await response.Content.ReadAsStringAsync();
                    if (content == null)
                    {
                        throw new Exception();
                    }

                    result = JsonConvert.DeserializeObject<List<AlarmMonitor>>(content);
                }
            }
            catch (Exception e)
            {
                // On failure the result holds just this one item, with Code "500", the exception
                // message and IsError set. Callers tell it apart from real alarms by IsError.
                var alarm = new AlarmMonitor
                {
                    Code = "500",
                    Message = e.Message,
                    IsError = true
                };
                result.Add(alarm);
            }

            return result;
        }

        /// <summary>
        /// Each part that is present starts with a space, so Floor "2" and Room "12" give " Floor 2
        /// Room 12" with a leading space. When no part is present, or the alarm is null and the
        /// exception is caught below, the result is empty.
        /// </summary>
        public static string BuildAlarmMessage(AlarmMonitor alarm)
        {
            var msg = "";

            try
            {
                if (string.IsNullOrEmpty(alarm.Floor) is false)
                {
                    msg += $" Floor {alarm.Floor}";
                }

                if (string.IsNullOrEmpty(alarm.Room) is false)
                {
                    msg += $" Room {alarm.Room}";
                }

                if (string.IsNullOrEmpty(alarm.BedString) is false)
                {
                    msg += $" Bed {alarm.BedString}";
                }

                if (string.IsNullOrEmpty(alarm.PatientName) is false)
                {
                    msg += $" Patient {alarm.PatientName}";
                }
            }
            catch (Exception)
            {
                // Silent
            }

            return msg;
        }
    }
}
