/*
 * Device node belonging to a gadget, listing the channels it outputs.
 */
using System.Collections.Generic;

namespace Aldatro.Common.Model
{
    public interface IDevice : INode
    {
        IGadget Gadget { get; }
        IEnumerable<IChannel> Outputs { get; }
    }
}
