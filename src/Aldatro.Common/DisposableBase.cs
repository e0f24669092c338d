using System;

namespace Aldatro.Common
{
	/// <summary>
	/// Implements the dispose pattern; derived classes release their managed resources in <see cref="DisposeManaged"/>.
	/// </summary>
	public abstract class DisposableBase : IDisposable
	{
		#region Properties

		public bool IsDisposed { get; private set; }

		#endregion Properties

		#region Methods

		public void Dispose()
		{
			// Later calls return at once, so DisposeManaged runs at most once. The flag is set
			// first, so a Dispose call made from inside DisposeManaged also returns.
			if (IsDisposed)
				return;

			IsDisposed = true;
			DisposeManaged();
			GC.SuppressFinalize(this);
		}

		protected virtual void DisposeManaged()
		{
		}

		#endregion Methods
	}
}
