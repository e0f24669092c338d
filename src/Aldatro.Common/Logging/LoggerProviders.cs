/*
 * Two logger providers. The composite hands each write to a logger from every imported
 * ILoggerProvider. The console provider writes each message on one line with the time, level and
 * scope. MEF fills the composite's provider list through ImportMany after the object is created.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

using Newtonsoft.Json.Linq;

namespace Aldatro.Common.Logging
{
	/// <summary>
	/// Hands every write on to all logger providers of the program.
	/// </summary>
	[Export]
	public class CompositeLoggerProvider : ILoggerProvider
	{
		#region Fields

		/// <summary>
		/// The list starts empty, so GetLogger works before composition. Each logger it builds
		/// copies the providers present at that moment into an array.
		/// </summary>
		[ImportMany(typeof(ILoggerProvider))]
		private IEnumerable<ILoggerProvider> providers = new ILoggerProvider[0];

		#endregion Fields

		#region Methods

		public ILogger GetLogger(string scope)
		{
			return new CompositeLogger(providers.Select(p => p.GetLogger(scope)).ToArray());
		}

		#endregion Methods

		#region Nested Types

		private class CompositeLogger : ILogger
		{
			private readonly ILogger[] loggers;

			public CompositeLogger(ILogger[] loggers)
			{
				this.loggers = loggers;
			}

			public void Write(LogLevel level, Exception e, JObject metadata, string format, params object[] args)
			{
				foreach (var logger in loggers)
					logger.Write(level, e, metadata, format, args);
			}
		}

		#endregion Nested Types
	}

	/// <summary>
	/// Writes log lines to the console.
	/// </summary>
	[Export(typeof(ILoggerProvider))]
	public class ConsoleLoggerProvider : ILoggerProvider
	{
		#region Methods

		public ILogger GetLogger(string scope)
		{
			return new ConsoleLogger(scope);
		}

		#endregion Methods

		#region Nested Types

		private class ConsoleLogger : ILogger
		{
			private readonly string scope;

			public ConsoleLogger(string scope)
			{
				this.scope = scope;
			}

			public void Write(LogLevel level, Exception e, JObject metadata, string format, params object[] args)
			{
				// Args are applied only when present, so a format containing braces but no args is
				// written as is; a null format gives an empty message.
				var message = format == null ? string.Empty : args == null || args.Length == 0 ? format : string.Format(format, args);
				if (e != null)
					message = string.IsNullOrEmpty(message) ? e.ToString() : message + Environment.NewLine + e;
				Console.WriteLine("{0:HH:mm:ss.fff} {1} [{2}] {3}", DateTime.Now, level, scope, message);
			}
		}

		#endregion Nested Types
	}
}
