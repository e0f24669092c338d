using System.Collections.Generic;

using Aldatro.DeviceInterface.Api.Gadget;

namespace Aldatro.DeviceInterface.Transport
{
    /// <summary>
    /// Finds the gadgets of one kind of connection and opens channels to them.
    /// </summary>
    internal interface ITransportManager
    {
        /// <summary>
        /// The gadgets reachable now; each descriptor can be passed to TryCreateTransport.
        /// </summary>
        IEnumerable<GadgetDescriptor> EnumerateGadgets();

        /// <summary>
        /// A channel to the gadget, or null when the descriptor is not of this manager's kind.
        /// </summary>
        ITransportChannel TryCreateTransport(GadgetConnectionDescriptor connectionDescriptor);
    }
}
