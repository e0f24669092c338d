/*
 * Routes log calls to loggers from the current LogManager. ILogger gets an Info shortcut. Any
 * ILoggable gets level methods that pick the logger by the object's runtime type and attach
 * metadata when the object also provides it.
 */
using System;

namespace Aldatro.Common.Logging
{
	public static class LoggerExtensions
	{
		#region Methods

		public static void Info(this ILogger self, string format, params object[] args)
		{
			self.Write(LogLevel.Info, null, null, format, args);
		}

		#endregion Methods
	}

	public static class LoggableExtensions
	{
		#region Methods

		public static void LogDebug(this ILoggable self, string format, params object[] args)
		{
			Write(self, LogLevel.Debug, null, format, args);
		}

		public static void LogInfo(this ILoggable self, string format, params object[] args)
		{
			Write(self, LogLevel.Info, null, format, args);
		}

		public static void LogWarning(this ILoggable self, string format, params object[] args)
		{
			Write(self, LogLevel.Warning, null, format, args);
		}

		public static void LogError(this ILoggable self, string format, params object[] args)
		{
			Write(self, LogLevel.Error, null, format, args);
		}

		/// <summary>
		/// The format may be left null to log only the exception.
		/// </summary>
		public static void LogError(this ILoggable self, Exception e, string format = null, params object[] args)
		{
			Write(self, LogLevel.Error, e, format, args);
		}

		private static void Write(ILoggable self, LogLevel level, Exception e, string format, object[] args)
		{
			var metadataProvider = self as ILogMetadataProvider;
			// The logger is looked up on each call, so a provider set later by
			// LogManager.Initialize is used from then on. Objects that are not
			// ILogMetadataProvider pass null metadata.
			LogManager.Current.GetLogger(self.GetType()).Write(level, e, metadataProvider?.GetMetadata(), format, args);
		}

		#endregion Methods
	}
}
