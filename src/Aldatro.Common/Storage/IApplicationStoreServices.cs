/*
 * Contract for storing named, typed values and trying to read them back.
 */
namespace Aldatro.Common.Storage
{
	public interface IApplicationStoreServices
	{
		#region Methods

		void SetValue<TValue>(string name, TValue value);

		bool TryGetValue<TValue>(out TValue value, string name);

		#endregion Methods
	}
}
