/*
 * Stores application log entries in a local SQLite table through helpers inherited from
 * BaseDatabase, with static methods to insert, list, filter by type and clear them.
 */
using EmsMobileApp.Database;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace EmsMobileApp.Model
{
    public class Log : BaseDatabase
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string Module { get; set; }
        public string Name { get; set; }
        public string Message { get; set; }     // Message of the log.
        public LogType LogType { get; set; }
        public string Exception { get; set; }   // Any exceptions sent to it.
        public DateTime DateCreated { get; set; }


        /// <summary>
        /// Deletes every log row and returns what the retried delete yields. Any exception,
        /// including one from opening the connection, is caught and reported as -1.
        /// </summary>
        public static async Task<int> Clean()
        {
            try
            {
                SQLiteAsyncConnection conn = await GetDatabaseConnection<Log>().ConfigureAwait(false);
                return await AttemptAndRetry(async () => await conn.DeleteAllAsync<Log>().ConfigureAwait(false), 3);
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// Unlike Clean, this and the methods below let exceptions reach the caller; each operation
        /// is passed to AttemptAndRetry with a count of 3.
        /// </summary>
        public static async Task<List<Log>> List()
        {
            SQLiteAsyncConnection conn = await GetDatabaseConnection<Log>().ConfigureAwait(false);
            return await AttemptAndRetry(async () => await conn.Table<Log>().ToListAsync().ConfigureAwait(false), 3);
        }

        /// <summary>
        /// Matches rows whose LogType, cast to int, equals filter.Value, ordered newest DateCreated
        /// first.
        /// </summary>
        public static async Task<List<Log>> FilterLogType(LogTypeFilter filter)
        {
            SQLiteAsyncConnection conn = await GetDatabaseConnection<Log>().ConfigureAwait(false);
            return await AttemptAndRetry(async () => await conn.Table<Log>().Where(r => (int)r.LogType == filter.Value).OrderByDescending(r => r.DateCreated).ToListAsync().ConfigureAwait(false), 3);
        }

        public static async Task<int> Insert(Log log)
        {
            SQLiteAsyncConnection conn = await GetDatabaseConnection<Log>().ConfigureAwait(false);
            // The result is the inserted row count.
            return await AttemptAndRetry(async () => await conn.InsertAsync(log).ConfigureAwait(false), 3);
        }
    }

}
