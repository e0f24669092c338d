/*
 * Setter for the format descriptor that IChannelData only exposes for reading.
 */
using Aldatro.Common.Model.Channels;

namespace Aldatro.Common.Model
{
    public interface IChannelDataInteralOperations
    {
        void SetFormatDescriptor(ChannelDataFormatDescriptor formatDescriptor);
    }
}
