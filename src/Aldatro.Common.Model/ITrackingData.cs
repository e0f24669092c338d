/*
 * Channel data sample carrying its touches as a Touch array.
 */
using Aldatro.Common.Serialization;

namespace Aldatro.Common.Model
{
    public interface ITrackingData : IChannelData, ISerializable
    {
        Touch[] Touches { get; }
    }
}
