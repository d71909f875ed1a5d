/*
 * Contract for writing a log entry tagged with module, LogType severity, name, message and
 * exception text.
 */
using EmsMobileApp.Model;

namespace EmsMobileApp.Services
{
    public interface ILogService
    {
        void WriteLog(string module, LogType type, string name, string message, string exception);
    }

}
