using Aldatro.DeviceInterface.Api.Device;

namespace Aldatro.Common.ZForce.Communication
{
    /// <summary>
    /// A lighting device of a zForce gadget: its LEDs are set through LED controllers.
    /// </summary>
    public class ZForceLightingDevice : ZForceDeviceBase
    {
        private readonly ILightingDevice lightingDevice;

        public ZForceLightingDevice(ZForceGadget gadget, ILightingDevice lightingDevice, IDeviceCommErrorNotifier deviceCommErrorNotifier)
            : base(gadget, lightingDevice, deviceCommErrorNotifier)
        {
            this.lightingDevice = lightingDevice;
        }

        /// <summary>
        /// totalLedCount sizes the controller's bitmask and state buffers and is not checked
        /// against the device here. Each call makes a new controller that shares this device's
        /// error notifier.
        /// </summary>
        public ZForceLightingLedController CreateLedController(int totalLedCount)
        {
            return new ZForceLightingLedController(lightingDevice, totalLedCount, DeviceCommErrorNotifier);
        }
    }
}
