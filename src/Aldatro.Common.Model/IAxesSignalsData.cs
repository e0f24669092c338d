using Aldatro.Common.Serialization;

namespace Aldatro.Common.Model
{
    /// <summary>
    /// Axes-based <see cref="IChannelData"/> interface.
    /// Contains axes instead of samples that could be split by hotspot descriptors.
    /// </summary>
    /// <typeparam name="TSample">The type of the sample.</typeparam>
    /// <seealso cref="ISerializable" />
    public interface IAxesSignalsData<out TSample> : IChannelData, ISerializable
    {
        /// <summary>
        /// Returns signal content axes.
        /// </summary>
        ISignalsAxis<TSample>[] Axes { get; }
    }
}
