using Aldatro.DeviceInterface.Api.Device;
using Aldatro.Common.Model.Enums;

namespace Aldatro.DeviceInterface.Simulator
{
    // a simulator for the Core zForce module: touches, gestures, signals and LED levels
    class SimulatorCoreDevice : SimulatorzForceDevice
    {
        public SimulatorCoreDevice(Simulator simulator, int address) : base(simulator, address)
        {
            StreamingChannels.Add(new GestureChannel(50));
            StreamingChannels.Add(new SignalChannel(50));
            StreamingChannels.Add(new LedLevelChannel(50));
        }

        // eight axes of eight signals, as the SignalChannel sends
        protected override int[] SignalsPerAxis
        {
            get { return new[] { 8, 8, 8, 8, 8, 8, 8, 8 }; }
        }

        public override DeviceAddress GetDeviceAddress()
        {
            return new DeviceAddress(DeviceType.Core, Address);
        }
    }
}
