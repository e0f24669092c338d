/*
 * A channel that also exposes the ZForce device it belongs to.
 */
using Aldatro.Common.Model;

namespace Aldatro.Common.ZForce.Communication
{
    public interface IZForceChannel : IChannel
    {
        IZForceDevice Device { get; }
    }
}
