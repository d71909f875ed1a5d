/*
 * Severity levels for log entries, with fixed numeric values from 0 to 2.
 */
namespace EmsMobileApp.Model
{
    public enum LogType
    {
        Error = 0,
        Warning = 1,
        Info = 2,
    }

}
