/*
 * Contract for supplying extra metadata, as a JSON object, for log entries.
 */
using Newtonsoft.Json.Linq;

namespace Aldatro.Common.Logging
{
	public interface ILogMetadataProvider
	{
		#region Methods

		JObject GetMetadata();

		#endregion Methods
	}
}
