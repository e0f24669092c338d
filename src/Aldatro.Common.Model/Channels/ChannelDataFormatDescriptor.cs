/*
 * Describes the binary layout of channel data and serializes itself: Serialize writes
 * DataFormatType as one byte, then passes the stream to WriteContent, which subclasses override to
 * append their own fields after calling base. Deserialize mirrors this order, reading the byte
 * before ReadContent.
 */
using System.IO;
using Aldatro.Common.Serialization;

namespace Aldatro.Common.Model.Channels
{
    /// <summary>
    /// Class describing binary format of channels data.
    /// Supports serialization and is required for proper deserialization of channels data.
    /// </summary>
    public class ChannelDataFormatDescriptor : ISerializable
    {
        /// <summary>
        /// One shared instance of type Unknown with no content fields.
        /// </summary>
        public static readonly ChannelDataFormatDescriptor Unknown = new ChannelDataFormatDescriptor(ChannelDataFormatType.Unknown);

        public ChannelDataFormatDescriptor() : this(ChannelDataFormatType.Unknown) { }

        public ChannelDataFormatDescriptor(ChannelDataFormatType dataFormatType)
        {
            DataFormatType = dataFormatType;
        }

        /// <summary>
        /// Gets the format type.
        /// </summary>
        public ChannelDataFormatType DataFormatType { get; private set; }

        /// <summary>
        /// Two nulls are equal, and a null first argument with a non-null second gives false;
        /// otherwise the first descriptor's virtual Equals decides, so subclass fields take part.
        /// </summary>
        public static bool Equals(ChannelDataFormatDescriptor descriptor1, ChannelDataFormatDescriptor descriptor2)
        {
            return descriptor1?.Equals((object)descriptor2) == true || (descriptor1 == null && descriptor2 == null);
        }

        public override bool Equals(object obj)
        {
            if (obj == null) { return false; }
            if (obj == this) { return true; }
            return Equals((ChannelDataFormatDescriptor)obj);
        }

        /// <summary>
        /// Compares only the format type; subclass overrides call this first and then compare their
        /// own fields.
        /// </summary>
        protected virtual bool Equals(ChannelDataFormatDescriptor other)
        {
            if (DataFormatType != other.DataFormatType) { return false; }
            return true;
        }

        /// <summary>
        /// Only the format type feeds the hash, so descriptors differing only in subclass fields
        /// share a hash, which stays consistent with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return (byte)DataFormatType;
        }

        protected virtual void SerializeContent(Stream targetStream)
        {
            var writer = new BinaryWriter(targetStream);
            WriteContent(writer);
        }

        protected virtual void DeserializeContent(Stream sourceStream)
        {
            var reader = new BinaryReader(sourceStream);
            ReadContent(reader);
        }

        protected virtual void WriteContent(BinaryWriter writer)
        {
        }

        protected virtual void ReadContent(BinaryReader reader)
        {
        }

        #region ISerializable implementation

        /// <summary>
        /// Stream layout is the type byte, then WriteContent fields in base-to-derived order;
        /// Deserialize must read them in exactly this order.
        /// </summary>
        void ISerializable.Serialize(Stream targetStream)
        {
            var writer = new BinaryWriter(targetStream);
            writer.Write((byte)DataFormatType);
            SerializeContent(targetStream);
        }

        /// <summary>
        /// The version bytes are ignored, and the type byte is cast without a range check.
        /// </summary>
        void ISerializable.Deserialize(Stream sourceStream, byte versionHigh, byte versionLow)
        {
            var reader = new BinaryReader(sourceStream);
            DataFormatType = (ChannelDataFormatType)reader.ReadByte();
            DeserializeContent(sourceStream);
        }

        #endregion
    }
}
