/*
 * Covariant device whose Outputs hide IDevice's, yielding TChannel instead of IChannel.
 */
using System.Collections.Generic;

namespace Aldatro.Common.Model
{
    public interface IDevice<out TChannel> : IDevice
    {
        new IEnumerable<TChannel> Outputs { get; }
    }
}
