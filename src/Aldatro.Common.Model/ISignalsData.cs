/*
 * Signals sample whose FormatDescriptor hides IChannelData's with a SignalsFormatDescriptor.
 */
using Aldatro.Common.Model.Channels;
using Aldatro.Common.Serialization;

namespace Aldatro.Common.Model
{
    public interface ISignalsData : IChannelData, ISerializable
    {
        new SignalsFormatDescriptor FormatDescriptor { get; }
    }
}
