using Aldatro.Workbench.Helpers.Model;

namespace Aldatro.Common.Utils
{
	public static class ByteConverter
	{
		/// <summary>
		/// The bytes as hex, as the message generator writes them.
		/// </summary>
		public static string ToHexString(byte[] bytes)
		{
			// The second argument is always false here.
			return MessageFormatting.ToHexString(bytes, false);
		}
	}
}
