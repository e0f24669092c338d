using System;
using System.Threading;

namespace Aldatro.Common.Utils
{
	/// <summary>
	/// Holds a named mutex; only the first holder of a name is the first instance.
	/// </summary>
	public class SingleInstanceGuard : DisposableBase
	{
		#region Fields

		private readonly Mutex mutex;

		#endregion Fields

		#region Constructors

		public SingleInstanceGuard(string name, bool isGlobal)
		{
			bool createdNew;
			// "Global\" names are shared across sessions, "Local\" per session. Only the creator
			// of the mutex owns it.
			mutex = new Mutex(true, (isGlobal ? @"Global\" : @"Local\") + name, out createdNew);
			IsFirstInstance = createdNew;
		}

		#endregion Constructors

		#region Properties

		public bool IsFirstInstance { get; private set; }

		#endregion Properties

		#region Methods

		protected override void DisposeManaged()
		{
			// Only the owner may release, and it must do so on the thread that created the guard.
			if (IsFirstInstance)
				mutex.ReleaseMutex();
			mutex.Dispose();
		}

		#endregion Methods
	}
}
