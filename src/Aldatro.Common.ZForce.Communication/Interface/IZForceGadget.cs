/*
 * A gadget contract that exposes two descriptor strings, its digitizers and an underlying
 * DeviceInterface gadget.
 */
using System.Collections.Generic;
using Aldatro.Common.Model;

namespace Aldatro.Common.ZForce.Communication
{
    public interface IZForceGadget : IGadget<IZForceDevice>
    {
        string                          ConnectionDescriptor { get; }
        string                          TransportDescriptor  { get; }

        IEnumerable<IZForceDigitizer>   Digitizers           { get; }
        /// <summary>
        /// Written with its full namespace, since Aldatro.DeviceInterface.Api.Gadget is not
        /// imported here.
        /// </summary>
        Aldatro.DeviceInterface.Api.Gadget.IGadget NdiGadget { get; }
    }
}
