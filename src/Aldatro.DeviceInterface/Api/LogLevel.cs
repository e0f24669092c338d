/*
 * Severities ordered from Error to Debug, with underlying values 0 to 3.
 */
namespace Aldatro.DeviceInterface.Api
{
    public enum LogLevel
    {
        Error,
        Warning,
        Info,
        Debug,
    }
}
