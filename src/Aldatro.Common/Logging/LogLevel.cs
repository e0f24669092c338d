/*
 * Log severities, numbered 0 for Error through 3 for Debug.
 */
namespace Aldatro.Common.Logging
{
    public enum LogLevel
    {
        Error,
        Warning,
        Info,
        Debug
    }
}
