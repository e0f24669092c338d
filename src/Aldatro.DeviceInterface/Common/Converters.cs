/*
 * Packing keeps a running integer of leftover bits: each value is masked to its width and appended
 * at the bottom, whole bytes are taken off the top, and a last partial byte is padded with zero
 * bits on the right. Unpacking runs the other way and drops padding too short to fill a value.
 */
using System.Collections.Generic;

namespace Aldatro.DeviceInterface.Common
{
    /// <summary>
    /// Packs samples of 8, 12 or 16 bits into bytes and back, most significant bit first.
    /// </summary>
    public static class Converters
    {
        public static byte[] IntegralDataToBytes(int bitsPerValue, ushort[] data)
        {
            var bytes = new List<byte>();
            int pending = 0;
            int pendingBits = 0;

            foreach (var value in data)
            {
                // At 12 bits, 0xABC then 0x123 give bytes AB, C1, 23; after the first value 0xC
                // waits with 4 pending bits.
                pending = (pending << bitsPerValue) | (value & ((1 << bitsPerValue) - 1));
                pendingBits += bitsPerValue;
                while (pendingBits >= 8)
                {
                    pendingBits -= 8;
                    bytes.Add((byte)(pending >> pendingBits));
                }

                // Only the bits not yet written stay, so pending never reaches 8 bits between
                // values.
                pending &= (1 << pendingBits) - 1;
            }

            if (pendingBits > 0)
            {
                bytes.Add((byte)(pending << (8 - pendingBits)));
            }

            return bytes.ToArray();
        }

        public static ushort[] BytesToIntegralData(int bitsPerValue, byte[] bytes)
        {
            // Whole values only, rounding down: 3 bytes at 12 bits give 2, and AB C1 23 unpacks
            // back to 0xABC and 0x123.
            var data = new ushort[bytes.Length * 8 / bitsPerValue];
            int pending = 0;
            int pendingBits = 0;
            int index = 0;

            foreach (var b in bytes)
            {
                pending = (pending << 8) | b;
                pendingBits += 8;
                // An if rather than a loop: for widths of 8 or more, at most one value completes
                // per byte.
                if (pendingBits >= bitsPerValue && index < data.Length)
                {
                    pendingBits -= bitsPerValue;
                    data[index++] = (ushort)(pending >> pendingBits);
                    pending &= (1 << pendingBits) - 1;
                }
            }

            return data;
        }
    }
}
