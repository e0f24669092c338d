using Aldatro.Common.Model;
using Aldatro.DeviceInterface.Message;
using NdiDevice = Aldatro.DeviceInterface.Api.Device.IDevice;

namespace Aldatro.Common.ZForce.Communication
{
    /// <summary>
    /// A device of a zForce gadget over its device interface (Aldatro.DeviceInterface) device.
    /// </summary>
    public abstract class ZForceDeviceBase : Device<IZForceChannel>, IZForceDevice
    {
        protected ZForceDeviceBase(ZForceGadget gadget, NdiDevice ndiDevice, IDeviceCommErrorNotifier deviceCommErrorNotifier)
            : base(gadget, ndiDevice.DeviceDescriptor.Type + " " + ndiDevice.DeviceDescriptor.Address.Index)
        {
            DeviceCommErrorNotifier = deviceCommErrorNotifier;
            DeviceType = DeviceTypeConverter.ToProtocolDeviceType(ndiDevice.DeviceDescriptor.Type);
            // The index is cut to a byte. Outside a checked context, an index above 255 keeps only
            // its low byte, so 257 becomes 1.
            DeviceIndex = (byte)ndiDevice.DeviceDescriptor.Address.Index;
        }

        /// <summary>
        /// Connected just means not yet disposed. The link to the device is not checked.
        /// </summary>
        public bool IsConnected => !IsDisposed;

        public ZForceDeviceType DeviceType { get; }

        public byte DeviceIndex { get; }

        public new IZForceGadget Gadget => (IZForceGadget)base.Gadget;

        protected IDeviceCommErrorNotifier DeviceCommErrorNotifier { get; }
    }
}
