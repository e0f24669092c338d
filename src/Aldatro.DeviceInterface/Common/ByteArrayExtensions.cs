using System;

using Aldatro.Workbench.Helpers.Model;

namespace Aldatro.DeviceInterface.Common
{
    public static class ByteArrayExtensions
    {
        /// <summary>
        /// The bytes as two hex digits each, separated by spaces.
        /// </summary>
        public static string ToHexString(this byte[] bytes, int offset, int length)
        {
            // The segment constructor throws when bytes is null or offset and length do not lie
            // within it.
            return MessageFormatting.ToHexString(new ArraySegment<byte>(bytes, offset, length).ToArray(), false);
        }
    }
}
