/*
 * A device contract that sits between gadget and channel. It names its Gadget, and each
 * IZForceChannel points back to a device, so navigation runs both ways.
 */
using System.Collections.Generic;
using Aldatro.Common.Model;

namespace Aldatro.Common.ZForce.Communication
{
    public interface IZForceDevice : IDevice<IZForceChannel>
    {
        bool                         IsConnected { get; }
        ZForceDeviceType             DeviceType  { get; }
        byte                         DeviceIndex { get; }
        IEnumerable<IZForceChannel>  Outputs     { get; }
        IZForceGadget                Gadget      { get; }
    }
}
