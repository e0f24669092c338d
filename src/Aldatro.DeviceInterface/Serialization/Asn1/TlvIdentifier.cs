/*
 * Holds the identifier octets of a TLV node, made of the class, the tag number and the constructed
 * flag, and encodes them in BER form. The first byte carries the class in its top two bits, the
 * constructed flag in bit 5 and the tag in its low five bits. Tags of 31 and above are written as
 * 0x1F followed by base-128 bytes, with the high bit set on every byte except the last. Equality
 * compares all three parts.
 */
using System;
using System.Collections.Generic;

namespace Aldatro.DeviceInterface.Serialization.Asn1
{
    public class TlvIdentifier
    {
        /// <summary>
        /// isConstructed defaults to true, which is why the serializers pass false for primitive
        /// fields.
        /// </summary>
        public TlvIdentifier(Class @class, int tag, bool isConstructed = true)
        {
            Class = @class;
            Tag = tag;
            IsConstructed = isConstructed;
        }

        public Class Class { get; }
        public int Tag { get; }
        public bool IsConstructed { get; }

        private enum TagRange
        {
            Low = 0x1f,
            Extra0 = 0x9f,
            Extra1 = 0x401f,
        }

        public static TlvIdentifier Deserialize(byte[] buffer, ref int position, int bufferLength)
        {
            if (position >= bufferLength)
            {
                return null;
            }

            var b = buffer[position++];
            // The top two bits give the class; bit 5 clear means primitive.
            var theClass = (Class)(byte)(b >> 6);
            var primitive = (b & 0x20) == 0;

            var tag = b & 0x1f;
            // A low five bits of 0x1F means the tag continues in base-128 bytes. For example, 1F
            // 81 00 gives 1 << 7 + 0 = 128.
            if (tag == 0x1f)
            {
                tag = 0;
                int b2;
                do
                {
                    // Running out of bytes in the middle of a multi-byte tag gives null rather
                    // than a partial tag.
                    if (position >= bufferLength)
                    {
                        return null;
                    }

                    tag <<= 7;
                    b2 = buffer[position++];
                    tag += b2 & 0x7f;
                } while ((b2 & 0x80) != 0);
            }

            return new TlvIdentifier(theClass, tag, !primitive);
        }

        public void Serialize(byte[] buffer, ref int position)
        {
            var b = (byte)(((byte)Class << 6) | ((IsConstructed ? 1 : 0) << 5));

            // Tags below 31 fit in the first byte. Tag 31 itself takes the long form, since 0x1F
            // there is the marker for a continued tag.
            if (Tag < 0x1f)
            {
                b |= (byte)Tag;
                buffer[position] = b;
                position++;
                return;
            }

            var rem = Tag;
            b |= 0x1f;

            var tmpBuffer = new List<byte> { b };
            do
            {
                // Each new byte is inserted at index 1, so the bytes end up most significant
                // first, and only the first one written, which becomes the last, lacks the
                // continuation bit. For example, tag 128 gives 1F-class byte, 81, 00.
                tmpBuffer.Insert(1, (byte)((rem & 0x7f) | (tmpBuffer.Count > 1 ? 0x80 : 0)));
                rem >>= 7;
            } while (rem != 0);

            // The buffer must have room for all the identifier bytes at position.
            Array.Copy(tmpBuffer.ToArray(), 0, buffer, position, tmpBuffer.Count);
            position += tmpBuffer.Count;
        }

        public override bool Equals(object obj)
        {
            if (obj == null || obj.GetType() != GetType())
            {
                return false;
            }

            var other = (TlvIdentifier)obj;

            return other.Class == Class && other.Tag == Tag && other.IsConstructed == IsConstructed;
        }

        public override int GetHashCode()
        {
            // The three parts are combined with XOR, so identifiers that are equal under Equals
            // always get equal hashes.
            return Class.GetHashCode() ^ Tag.GetHashCode() ^ IsConstructed.GetHashCode();
        }

        public override string ToString()
        {
            return $"Class: {Class}, Tag: {Tag}, Constructed: {IsConstructed}";
        }

        public string ToShortString()
        {
            // The constructed flag is left out; the pretty format shows it instead by printing hex
            // content or children.
            return $"Class: {Class}, Tag: {Tag}";
        }
    }
}
