using System;

namespace Aldatro.Common.Serialization
{
	/// <summary>
	/// The two bytes that a binary serialization form writes of a "high.low" version string.
	/// </summary>
	public static class VersionStringExtensions
	{
		/// <summary>
		/// "2.5" gives 2. A single number such as "2" throws. The cast keeps only the low 8 bits:
		/// 300 gives 44.
		/// </summary>
		public static byte GetVersionHigh(this string version)
		{
			return (byte)Version.Parse(version).Major;
		}

		public static byte GetVersionLow(this string version)
		{
			return (byte)Version.Parse(version).Minor;
		}
	}
}
