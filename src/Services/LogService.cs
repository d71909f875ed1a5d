/*
 * Writes a log entry to the local Log table only when a LogEnable record exists and has logging
 * enabled. With no record, nothing is written.
 */
using System;
using EmsMobileApp.Model;

namespace EmsMobileApp.Services
{
    public class LogService : ILogService
    {
        /// <summary>
        /// Being async void, callers continue without waiting for the settings read or the insert.
        /// </summary>
        public async void WriteLog(string module, LogType type, string name, string message, string exception)
        {
            LogEnable logState = await LogEnable.Get();
            if (logState != null)
            {
                if (logState.IsLogEnabled is false)
                {
                    return;
                }

                Log log = new Log
                {
                    LogType = type,
                    Module = module,
                    Name = name,
                    Message = message,
                    Exception = exception,
                    DateCreated = DateTime.UtcNow
                };

                await Log.Insert(log);
            }
        }
    }
}
