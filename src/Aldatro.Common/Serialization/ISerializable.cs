/*
 * Stream serialization contract whose Deserialize receives a two-byte version, high and low.
 */
using System.IO;

namespace Aldatro.Common.Serialization
{
	public interface ISerializable
	{
		#region Methods

		void Serialize(Stream targetStream);

		void Deserialize(Stream sourceStream, byte versionHigh, byte versionLow);

		#endregion Methods
	}
}
