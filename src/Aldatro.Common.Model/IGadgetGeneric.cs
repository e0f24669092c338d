/*
 * Covariant gadget whose Devices hide IGadget's, yielding TDevice instead.
 */
using System.Collections.Generic;

namespace Aldatro.Common.Model
{
    public interface IGadget<out TDevice> : IGadget
    {
        new IEnumerable<TDevice> Devices { get; }
    }
}
