/*
 * Receives log text together with its LogLevel severity.
 */
namespace Aldatro.DeviceInterface.Api
{
    public interface ILogHandler
    {
        void OnLogMessage(LogLevel logLevel, string message);
    }
}
