using System.Text;

namespace Aldatro.DeviceInterface.Common
{
    public static class ByteArrayExtensions
    {
        /// <summary>
        /// The bytes as two hex digits each, separated by spaces.
        /// </summary>
        public static string ToHexString(this byte[] bytes, int offset, int length)
        {
            var sb = new StringBuilder();
            for (var i = offset; i < offset + length; i++)
            {
                if (i > offset)
                {
                    sb.Append(' ');
                }

                sb.Append(bytes[i].ToString("X2"));
            }

            return sb.ToString();
        }
    }
}
