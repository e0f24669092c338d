using Aldatro.DeviceInterface.Api.Device;
using Aldatro.DeviceInterface.Api.Payloads;
using Aldatro.DeviceInterface.Message;
using Aldatro.Common.Model.Enums;

namespace Aldatro.DeviceInterface.Simulator
{
    // a simulator for the Lighting module
    class SimulatorLightingDevice:SimulatorDevice
    {
        public SimulatorLightingDevice(Simulator simulator, int address):base(simulator,address)
        {
        }

        public override DeviceAddress GetDeviceAddress()
        {
            return new DeviceAddress(DeviceType.Lighting, Address);
        }

        protected override bool HandleDeviceMessage(IMessage message)
        {
            return false;
        }
    }
}
