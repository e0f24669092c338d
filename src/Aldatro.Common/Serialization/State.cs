using System.Collections.Generic;

namespace Aldatro.Common.Serialization
{
	/// <summary>
	/// The named values that a view model keeps of its local state.
	/// </summary>
	public class State : Dictionary<string, object>
	{
	}
}
