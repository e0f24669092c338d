/*
 * Sends log messages from the library through a single shared LogManager to an optional
 * ILogHandler, filtering them by a configured level. The default level is Error. Each Log method
 * passes its message on only when the configured level compares greater than or equal to that
 * message's level. With no handler set, messages are dropped without error.
 */
namespace Aldatro.DeviceInterface.Api
{
    using Aldatro.DeviceInterface.Common;

    internal class LogManager
    {
        private static LogManager instance;
        private LogLevel logLevel;
        private ILogHandler logHandler;

        public static LogManager Get()
        {
            // Creates the instance on the first call and returns the same one on every later call.
            return instance ?? (instance = new LogManager());
        }

        private LogManager()
        {
            this.logLevel = LogLevel.Error;
        }

        public void SetLogHandler(ILogHandler logHandler)
        {
            this.logHandler = logHandler;
        }

        public void SetLogLevel(LogLevel logLevel)
        {
            this.logLevel = logLevel;
        }

        public void LogError(string message)
        {
            if (this.logLevel >= LogLevel.Error)
            {
                // The null-conditional call means nothing happens until SetLogHandler has been
                // given a handler.
                this.logHandler?.OnLogMessage(LogLevel.Error, message);
            }
        }

        public void LogWarning(string message)
        {
            if (this.logLevel >= LogLevel.Warning)
            {
                this.logHandler?.OnLogMessage(LogLevel.Warning, message);
            }
        }

        public void LogInfo(string message)
        {
            if (this.logLevel >= LogLevel.Info)
            {
                this.logHandler?.OnLogMessage(LogLevel.Info, message);
            }
        }

        public void LogDebug(string message)
        {
            if (this.logLevel >= LogLevel.Debug)
            {
                this.logHandler?.OnLogMessage(LogLevel.Debug, message);
            }
        }

        /// <summary>
        /// The bytes are turned into hex only after the level check passes, so no string is built
        /// when debug output is off.
        /// </summary>
        public void LogDebug(string prefix, byte[] bytes, int offset, int length)
        {
            if (this.logLevel >= LogLevel.Debug)
            {
                this.logHandler?.OnLogMessage(LogLevel.Debug, prefix + ByteArrayExtensions.ToHexString(bytes, offset, length));
            }
        }
    }
}
