/*
 * Channel node tied to a device: exposes its active state, format descriptor and data type, and
 * raises events for activity, format and incoming data.
 */
using System;

namespace Aldatro.Common.Model
{
    public interface IChannel : INode, IDisposable
    {
        bool IsActive { get; }
        IDevice Device { get; }
        Channels.ChannelDataFormatDescriptor DataFormatDescriptor { get; }
        ChannelDataType DataType { get; }

        event EventHandler IsActiveChanged;
        event EventHandler<ChannelDataEventArgs<IChannelData>> Data;
        event EventHandler DataFormatDescriptorChanged;
    }
}
