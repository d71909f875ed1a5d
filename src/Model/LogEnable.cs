/*
 * Stores an on/off switch for logging as one SQLite row, following the same pattern as the
 * settings records: InitSql seeds a row with logging off when the table is empty, Get reads the
 * first row, and Update writes it back by Id through AttemptAndRetry.
 */
using EmsMobileApp.Database;
using EmsMobileApp.Model;
using SQLite;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace EmsMobileApp.Model
{
    public class LogEnable : BaseDatabase, INotifyPropertyChanged
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        bool isLogEnabled;
        public bool IsLogEnabled
        {
            get { return isLogEnabled; }
            set
            {
                isLogEnabled = value;
                OnPropertyChanged(nameof(IsLogEnabled));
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
        /// Being async void, it can't be awaited, so Get may return null until the seed insert has
        /// finished.
        /// </summary>
        public static async void InitSql()
        {

            var conn = await GetDatabaseConnection<LogEnable>().ConfigureAwait(false);
            var count = await conn.Table<LogEnable>().CountAsync();
            if (count == 0)
            {
                var logEnable = new LogEnable()
                {
                    IsLogEnabled = false
                };

                await AttemptAndRetry(async () => await conn.InsertAsync(logEnable).ConfigureAwait(false));
            }
        }

        /// <summary>
        /// Returns the number of rows changed; a LogEnable not obtained from Get has Id 0 and
        /// updates nothing.
        /// </summary>
        public async static Task<int> Update(LogEnable logEnable)
        {
            var conn = await GetDatabaseConnection<LogEnable>().ConfigureAwait(false);
            return await AttemptAndRetry(async () => await conn.UpdateAsync(logEnable).ConfigureAwait(false));
        }

        public async static Task<LogEnable> Get()
        {
            var conn = await GetDatabaseConnection<LogEnable>().ConfigureAwait(false);
            return await AttemptAndRetry(async () => await conn.Table<LogEnable>().FirstOrDefaultAsync().ConfigureAwait(false));
        }

    }
}
