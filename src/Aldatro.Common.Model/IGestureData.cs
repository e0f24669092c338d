/*
 * Channel data sample carrying its gestures as a Gesture array.
 */
using Aldatro.Common.Serialization;

namespace Aldatro.Common.Model
{
    public interface IGestureData : IChannelData, ISerializable
    {
        Gesture[] Gestures { get; }
    }
}
