/*
 * Base for deserialized channel data: ISerializable hands the stream straight to WriteContent or
 * ReadContent, which subclasses override for their payload. No type byte is written and the format
 * descriptor is not in the stream.
 */
using System.IO;
using Aldatro.Common.Serialization;

namespace Aldatro.Common.Model.Channels.Data
{
    public abstract class ChannelDataBase : IChannelData, ISerializable, IChannelDataInteralOperations
    {
        public abstract string ToCsvTitle();

        public abstract string ToCsv(string timestamp);

        /// <summary>
        /// Leaves FormatDescriptor null; the typed FormatDescriptor getters in subclasses cast
        /// whatever is later set.
        /// </summary>
        protected ChannelDataBase() { }

        protected ChannelDataBase(ChannelDataFormatDescriptor formatDescriptor)
        {
            FormatDescriptor = formatDescriptor;
        }

        public ChannelDataFormatDescriptor FormatDescriptor { get; private set; }

        protected virtual void SerializeContent(Stream targetStream)
        {
            WriteContent(new BinaryWriter(targetStream));
        }

        protected virtual void DeserializeContent(Stream sourceStream)
        {
            ReadContent(new BinaryReader(sourceStream));
        }

        protected virtual void WriteContent(BinaryWriter writer)
        {
        }

        protected virtual void ReadContent(BinaryReader reader)
        {
        }

        #region ISerializable implementation

        void ISerializable.Serialize(Stream targetStream)
        {
            SerializeContent(targetStream);
        }

        void ISerializable.Deserialize(Stream sourceStream, byte versionHigh, byte versionLow)
        {
            DeserializeContent(sourceStream);
        }

        #endregion

        /// <summary>
        /// Attaches the descriptor after construction, since the serialized payload carries none.
        /// </summary>
        void IChannelDataInteralOperations.SetFormatDescriptor(ChannelDataFormatDescriptor formatDescriptor)
        {
            FormatDescriptor = formatDescriptor;
        }
    }
}
