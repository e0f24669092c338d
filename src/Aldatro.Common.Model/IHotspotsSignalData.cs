/*
 * Channel data sample exposing its samples as a covariant TSample array.
 */
using Aldatro.Common.Serialization;

namespace Aldatro.Common.Model
{
    public interface IHotspotsSignalData<out TSample> : IChannelData, ISerializable
    {
        TSample[] Samples { get; }
    }
}
