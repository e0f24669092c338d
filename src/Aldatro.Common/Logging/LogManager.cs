using System;

namespace Aldatro.Common.Logging
{
	/// <summary>
	/// Gives out the loggers of the provider that the program initialized; writes to the console until then.
	/// </summary>
	public class LogManager
	{
		#region Fields

		/// <summary>
		/// Starts with a console provider, so loggers asked for before Initialize still write
		/// somewhere.
		/// </summary>
		private static LogManager current = new LogManager(new ConsoleLoggerProvider());

		private readonly ILoggerProvider provider;

		#endregion Fields

		#region Constructors

		private LogManager(ILoggerProvider provider)
		{
			this.provider = provider;
		}

		#endregion Constructors

		#region Properties

		public static LogManager Current
		{
			get { return current; }
		}

		#endregion Properties

		#region Methods

		/// <summary>
		/// Replaces the current manager. Loggers handed out earlier keep writing to the provider
		/// they came from.
		/// </summary>
		public static void Initialize(ILoggerProvider provider)
		{
			current = new LogManager(provider);
		}

		public ILogger GetLogger<T>()
		{
			return GetLogger(typeof(T));
		}

		public ILogger GetLogger(Type type)
		{
			// The scope is the type's full name, so each class logs under its namespace-qualified
			// name.
			return provider.GetLogger(type.FullName);
		}

		#endregion Methods
	}
}
