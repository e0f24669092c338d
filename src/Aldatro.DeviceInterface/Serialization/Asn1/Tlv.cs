/*
 * Represents one BER-style tag-length-value node and encodes it to bytes or decodes it from bytes.
 * A node is either primitive, carrying PrimitiveData, or constructed, carrying child nodes.
 * Deserialize reads the identifier, length and content recursively. Serialize writes the content
 * first and then patches in the length once its size is known. Static helpers convert integers,
 * booleans, ASCII strings and bit strings to and from content bytes for the field serializers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Aldatro.DeviceInterface.Api;
using Aldatro.DeviceInterface.Common;

namespace Aldatro.DeviceInterface.Serialization.Asn1
{
    public class Tlv : IPrettyFormattable
    {
        /// <summary>
        /// Only the constructed-node constructor fills this list; primitive nodes keep it empty, so
        /// Children is never null.
        /// </summary>
        private readonly List<Tlv> children = new List<Tlv>();

        public Tlv(TlvIdentifier identifier, IEnumerable<Tlv> children)
        {
            Identifier = identifier;
            this.children.AddRange(children);
        }

        /// <summary>
        /// The array is stored, not copied, so later changes to it show up in the node. Nodes built
        /// from children leave PrimitiveData null.
        /// </summary>
        public Tlv(TlvIdentifier identifier, byte[] data)
        {
            Identifier = identifier;
            PrimitiveData = data;
        }

        public TlvIdentifier Identifier { get; }

        public IEnumerable<Tlv> Children => children;

        public bool IsConstructed => Identifier.IsConstructed;

        public byte[] PrimitiveData { get; }

        /// <summary>
        /// Produces minimal big-endian two's-complement bytes. For example, 0 gives 00, 200 gives
        /// 00 C8, -1 gives FF, and -200 gives FF 38.
        /// </summary>
        public static byte[] SerializeInt(int value)
        {
            var val = value;
            var sb = new List<byte>();
            if (val == 0)
            {
                sb.Insert(0, 0);
            }
            else if (value >= 0)
            {
                // Bytes are taken from the low end and inserted at the front until nothing is
                // left, so 200 first gives the single byte C8.
                while (val != 0)
                {
                    sb.Insert(0, (byte)(val & 255));
                    val >>= 8;
                }

                // A leading byte with its top bit set would read back as negative, so a zero byte
                // is prepended; this is how 200 becomes 00 C8.
                if ((sb[0] & 0x80) == 0x80)
                {
                    sb.Insert(0, 0);
                }
            }
            else
            {
                // The arithmetic shift fills with ones, so the loop stops at -1. For -200 it
                // stores 38, and then val becomes -1.
                do
                {
                    sb.Insert(0, (byte)(val & 255));
                    val >>= 8;
                } while (val != -1);

                // If the top bit of the leading byte is clear, the value would read back as
                // positive, so FF is prepended, turning 38 into FF 38.
                if ((sb[0] & 0x80) == 0x00)
                {
                    sb.Insert(0, 0xFF);
                }
            }

            return sb.ToArray();
        }

        public static int DeserializeInt(byte[] data)
        {
            // Casting the first byte to sbyte extends its sign, and the following bytes are
            // shifted in as unsigned. For example, FF 38 gives -1 << 8 | 0x38 = -200. The data
            // must hold at least one byte. Input longer than four bytes keeps only the low 32
            // bits.
            int res = (sbyte)data[0];

            for (var i = 1; i < data.Length; i++)
            {
                res = (res << 8) | data[i];
            }

            return res;
        }

        public static byte[] SerializeBool(bool value)
            => new[] { value ? (byte)0xFF : (byte)0 };

        /// <summary>
        /// Only 0xFF is true, matching what SerializeBool writes; any other first byte is false.
        /// </summary>
        public static bool DeserializeBool(byte[] data) => data[0] == 0xFF;

        /// <summary>
        /// ASCIIEncoding replaces characters outside ASCII with '?', so such strings do not
        /// round-trip.
        /// </summary>
        public static byte[] SerializeString(string value) => new ASCIIEncoding().GetBytes(value);

        public static string DeserializeString(byte[] data) => new ASCIIEncoding().GetString(data.ToArray());

        // the unused bits of the last byte first, then the bits from the top bit of the first byte on
        public static byte[] SerializeBitString(bool[] bits)
        {
            // One leading byte holds the unused-bit count, followed by the bits packed eight per
            // byte. For example, 5 bits give 2 bytes with data[0] = 16 - 8 - 5 = 3. An empty array
            // gives the single byte 00.
            var data = new byte[1 + (bits.Length + 7) / 8];
            data[0] = (byte)(data.Length * 8 - 8 - bits.Length);
            for (var i = 0; i < bits.Length; i++)
            {
                if (bits[i])
                {
                    // Bit i goes into byte 1 + i / 8, counting down from the top bit, so bits[0]
                    // sets 0x80 and bits[9] sets 0x40 of data[2].
                    data[1 + i / 8] |= (byte)(0x80 >> (i % 8));
                }
            }

            return data;
        }

        public static bool[] DeserializeBitString(byte[] data)
        {
            if (data.Length == 0)
            {
                return new bool[0];
            }

            // The bit count is all bits after the first byte minus the unused count, clamped at
            // zero. For example, 03 A8 gives 8 - 3 = 5 bits from 10101000: true, false, true,
            // false, true.
            var len = Math.Max((data.Length - 1) * 8 - data[0], 0);
            var bits = new bool[len];
            var bitIndex = 0;

            for (var i = 1; i < data.Length; i++)
            {
                for (var mask = 0x80; mask > 0; mask = mask >> 1)
                {
                    // Stopping at len drops the unused bits of the last byte.
                    if (bitIndex >= len)
                    {
                        break;
                    }

                    bits[bitIndex++] = (data[i] & mask) != 0;
                }
            }

            return bits;
        }

        /// <summary>
        /// Reads one node starting at position and advances position past it. It returns null when
        /// the identifier, the length or the content does not fit before bufferLength, and position
        /// may then have moved partway.
        /// </summary>
        public static Tlv Deserialize(byte[] buffer, ref int position, int bufferLength)
        {
            var identifier = TlvIdentifier.Deserialize(buffer, ref position, bufferLength);
            if (identifier == null)
            {
                return null;
            }

            var length = ReadLength(buffer, ref position, bufferLength);
            if (!length.HasValue)
            {
                return null;
            }

            var len = length.Value;

            // The declared length must fit in the bytes that remain, or the whole node is
            // rejected.
            if (len < 0 || len > bufferLength - position)
            {
                return null;
            }

            if (!identifier.IsConstructed)
            {
                var data = new byte[len];
                Array.Copy(buffer, position, data, 0, len);

                position += len;
                return new Tlv(identifier, data);
            }

            var children = new List<Tlv>();
            var posEnd = position + len;

            // Children are read until the declared content end. A child that fails to decode is
            // logged and left out of Children.
            while (position < posEnd)
            {
                var tlv = Deserialize(buffer, ref position, bufferLength);
                if (tlv != null)
                {
                    children.Add(tlv);
                }
                else
                {
                    LogManager.Get().LogError("Tlv: Warning: Got an undeserializable child");
                }
            }

            return new Tlv(identifier, children);
        }

        /// <summary>
        /// Writes the identifier, reserves one byte for the length, writes the content, and then
        /// lets WriteLength fill in or widen the length. The caller must supply a buffer with room
        /// for the whole encoding, including any extra length bytes.
        /// </summary>
        public void Serialize(byte[] buffer, ref int position)
        {
            Identifier.Serialize(buffer, ref position);
            // One byte is reserved because the short length form needs only one; WriteLength moves
            // the content if more are needed.
            var lengthBegin = position++;
            if (!IsConstructed)
            {
                Array.Copy(PrimitiveData, 0, buffer, position, PrimitiveData.Length);
                position += PrimitiveData.Length;
            }
            else
            {
                foreach (var child in Children)
                {
                    child.Serialize(buffer, ref position);
                }
            }

            // The length can only be known after all content, including nested children, has been
            // written.
            WriteLength(buffer, lengthBegin, ref position);
        }

        public override string ToString()
        {
            return $"Id: {Identifier}, Num children: {Children.Count()}";
        }

        /// <summary>
        /// Prints the identifier, then either the hex content or one line per child, indented by
        /// one tab per nesting level.
        /// </summary>
        public string ToPrettyFormat(int level = 0)
        {
            var sb = string.Empty;

            sb = sb + Identifier.ToShortString() + " | ";
            if (!IsConstructed)
            {
                sb += PrimitiveData.ToHexString(0, PrimitiveData.Length);
            }
            else
            {
                level++;
                foreach (var child in Children)
                {
                    sb += Environment.NewLine;
                    for (var i = 0; i < level; i++)
                    {
                        sb += "\t";
                    }

                    sb += child.ToPrettyFormat(level);
                }
            }

            return sb;
        }

        private static void WriteLength(byte[] buffer, int lengthBegin, ref int position)
        {
            // The content size is everything written after the reserved length byte.
            var lengthSize = position - lengthBegin - 1;

            // A content size up to 127 fits the short form in the reserved byte, and nothing needs
            // to move.
            if (lengthSize <= 0x7F)
            {
                buffer[lengthBegin] = (byte)lengthSize;
                return;
            }

            // The long form is 0x80 plus the count of length bytes, followed by the length in
            // big-endian order. For example, 300 gives 82 01 2C, built by inserting 2C and then 01
            // at index 1 while incrementing the first byte.
            var tmpBuffer = new List<byte> { 0x80 };
            do
            {
                tmpBuffer.Insert(1, (byte)lengthSize);
                lengthSize >>= 8;
                tmpBuffer[0]++;
            } while (lengthSize != 0);

            // The content is shifted right by the number of extra length bytes. Buffer.BlockCopy
            // within the same array copes with the overlapping ranges.
            Buffer.BlockCopy(
                buffer,
                lengthBegin + 1,
                buffer,
                lengthBegin + tmpBuffer.Count,
                position - lengthBegin - 1);

            Array.Copy(tmpBuffer.ToArray(), 0, buffer, lengthBegin, tmpBuffer.Count);
            // The single reserved byte is already counted in position, so only the extra length
            // bytes are added.
            position += tmpBuffer.Count - 1;
        }

        /// <summary>
        /// Reads a length in the short or long form and returns null if the buffer ends first. For
        /// example, 82 01 2C gives 300, and a lone 80 gives 0.
        /// </summary>
        private static int? ReadLength(byte[] buffer, ref int position, int bufferLength)
        {
            if (position >= bufferLength)
            {
                return null;
            }

            int b = buffer[position++];
            // With the top bit clear, the byte itself is the length, from 0 to 127.
            if ((b & 0x80) == 0)
            {
                return b;
            }

            // The low seven bits give how many big-endian length bytes follow.
            var cnt = b & 0x7F;
            b = 0;
            for (var i = 0; i < cnt; i++)
            {
                if (position >= bufferLength)
                {
                    return null;
                }

                b <<= 8;
                b += buffer[position++];
            }

            return b;
        }
    }
}
