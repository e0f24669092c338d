/*
 * A logger writes formatted messages with a level, an exception and JSON metadata; a provider
 * hands out loggers by scope.
 */
using System;

using Newtonsoft.Json.Linq;

namespace Aldatro.Common.Logging
{
    public interface ILogger
    {
        void Write(LogLevel level, Exception e, JObject metadata, string format, params object[] args);
    }

    public interface ILoggerProvider
    {
        ILogger GetLogger(string scope);
    }
}
