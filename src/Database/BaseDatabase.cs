/*
 * Gives model classes one shared, lazily opened SQLite connection and a retry wrapper. Subclasses
 * call GetDatabaseConnection<T> before each query so that T's table exists, then run the query
 * through AttemptAndRetry.
 */
using Polly;
using SQLite;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace EmsMobileApp.Database
{
    public abstract class BaseDatabase
    {
        /// <summary>
        /// Opened on first use and shared by every subclass. The flags create the database file if
        /// it is absent and allow shared cache.
        /// </summary>
        private static readonly Lazy<SQLiteAsyncConnection> _databaseConnectionHolder =
            new Lazy<SQLiteAsyncConnection>(() =>
                new SQLiteAsyncConnection(App.DatabaseLocation,
                    SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.SharedCache, true));

        private static SQLiteAsyncConnection DatabaseConnection => _databaseConnectionHolder.Value;

        protected static async Task<SQLiteAsyncConnection> GetDatabaseConnection<T>()
        {
            // Tables are matched by the type's simple name, so the enable-WAL and create-table
            // pair runs once for each type new to this connection.
            if (!DatabaseConnection.TableMappings.Any(x => x.MappedType.Name == typeof(T).Name))
            {
                await DatabaseConnection.EnableWriteAheadLoggingAsync().ConfigureAwait(false);
                await DatabaseConnection.CreateTablesAsync(CreateFlags.None, typeof(T)).ConfigureAwait(false);
            }

            return DatabaseConnection;
        }

        protected static Task<T> AttemptAndRetry<T>(Func<Task<T>> action, int numRetries = 3)
        {
            // Waits grow as 2^attempt seconds, giving 2, 4 and then 8 seconds for the default
            // three retries, so the action runs up to four times. Only SQLiteException is retried;
            // any other exception, and the last failure, propagate to the caller.
            static TimeSpan PollyRetryAttempt(int attemptNumber) => TimeSpan.FromSeconds(Math.Pow(2, attemptNumber));

            return Policy.Handle<SQLiteException>()
                .WaitAndRetryAsync(numRetries, PollyRetryAttempt)
                .ExecuteAsync(action);
        }
    }
}
