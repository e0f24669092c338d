/*
 * Declares the contract for a zForce gadget over IZForceDevice devices, exposing the underlying
 * device interface gadget, connection and transport descriptors, its digitizers, a disconnect
 * notification and a capability check.
 */
using System.Collections.Generic;
using Aldatro.Common.Model;
using Aldatro.Common.ZForce.Communication.ErrorInformation;
using Aldatro.Common.ZForce.Communication.ErrorThresholds;
using Aldatro.DeviceInterface.Api.Device;
using Aldatro.DeviceInterface.Api.Gadget;
using Aldatro.DeviceInterface.Message;

namespace Aldatro.Common.ZForce.Communication
{
    public interface IZForceGadget : IGadget<IZForceDevice>
    {
        Aldatro.DeviceInterface.Api.Gadget.IGadget NdiGadget { get; }
        new string ConnectionDescriptor { get;  }
        string TransportDescriptor { get; }
        IEnumerable<IZForceDigitizer> Digitizers { get; }
        void NotifyDisconnected();
        bool HasCapability(GadgetCapability capability);
    }
}
