/*
 * Adds a SignalsFormat byte to the format descriptor: the constructor fixes the base type to
 * Signals, and WriteContent and ReadContent handle the byte right after the base fields, so
 * subclasses must call base first.
 */
using System;
using System.IO;

namespace Aldatro.Common.Model.Channels
{
    /// <summary>
    /// Base class for signals format descriptors.
    /// </summary>
    public abstract class SignalsFormatDescriptor : ChannelDataFormatDescriptor
    {
        protected SignalsFormatDescriptor() { }

        protected SignalsFormatDescriptor(SignalsFormat signalsFormat) :
            base((ChannelDataFormatType)ChannelDataFormatType.Signals)
        {
            SignalsFormat = (SignalsFormat) signalsFormat;
        }

        public SignalsFormat SignalsFormat { get; private set; }

        protected override void WriteContent(BinaryWriter writer)
        {
            base.WriteContent(writer);
            writer.Write((byte)SignalsFormat);
        }

        protected override void ReadContent(BinaryReader reader)
        {
            base.ReadContent(reader);
            SignalsFormat = (SignalsFormat) reader.ReadByte();
        }

        protected override bool Equals(ChannelDataFormatDescriptor other)
        {
            if (!base.Equals(other)) { return false; }

            // For a non-signals descriptor the null-conditional yields null, which never matches,
            // giving false.
            if (SignalsFormat != (other as SignalsFormatDescriptor)?.SignalsFormat)
            {
                return false;
            }

            return true;
        }
    }
}
