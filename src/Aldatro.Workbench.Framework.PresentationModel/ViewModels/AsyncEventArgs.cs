/*
 * Event arguments through which handlers contribute tasks that produce TValue results. AddValue
 * locks the list, so handlers on different threads can add concurrently, and Values exposes the
 * collected tasks.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Aldatro.Workbench.Framework.PresentationModel.ViewModels
{
	public delegate void AsyncEventHandler<TValue>(object sender, AsyncEventArgs<TValue> args);

	public class AsyncEventArgs<TValue>
	{
		#region Fields

		private readonly List<Task<TValue>> values = new List<Task<TValue>>();

		#endregion Fields

		#region Properties

		public IEnumerable<Task<TValue>> Values => values;

		#endregion Properties

		#region Methods

		public void AddValue(Task<TValue> value)
		{
			lock (values)
			{
				values.Add(value);
			}
		}

		#endregion Methods
	}
}
