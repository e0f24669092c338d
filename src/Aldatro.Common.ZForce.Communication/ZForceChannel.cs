using Aldatro.Common.Model;
using Aldatro.Common.Model.Channels;

namespace Aldatro.Common.ZForce.Communication
{
    /// <summary>
    /// An output of a zForce device: the device's notifications of one kind, as channel data.
    /// </summary>
    public class ZForceChannel<TData> : Channel<TData>, IZForceChannel where TData : class, IChannelData
    {
        /// <summary>
        /// Internal, so only devices in this assembly make channels. The cast in
        /// IZForceChannel.Device relies on this.
        /// </summary>
        internal ZForceChannel(ZForceDeviceBase device, ChannelDataType dataType, string name, ChannelDataFormatDescriptor dataFormatDescriptor)
            : base(device, dataType.ToString(), name, dataFormatDescriptor)
        {
            DataType = dataType;
        }

        public override ChannelDataType DataType { get; }

        IZForceDevice IZForceChannel.Device => (IZForceDevice)Device;

        /// <summary>
        /// Only code in this assembly publishes data on a channel.
        /// </summary>
        internal void Publish(TData data)
        {
            OnData(data);
        }
    }
}
