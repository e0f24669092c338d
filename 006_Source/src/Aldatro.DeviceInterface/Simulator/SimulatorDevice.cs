using Aldatro.DeviceInterface.Api.Device;
using Aldatro.DeviceInterface.Message;

namespace Aldatro.DeviceInterface.Simulator
{
    // a device of a simulated gadget, at an address of its own kind
    internal abstract class SimulatorDevice
    {
        protected SimulatorDevice(Simulator simulator, int address)
        {
            Simulator = simulator;
            Address = address;
        }

        public Simulator Simulator { get; }

        public int Address { get; }

        public abstract DeviceAddress GetDeviceAddress();

        internal bool HandleMessage(IMessage message)
        {
            return HandleDeviceMessage(message);
        }

        // answers a request through Simulator.SendMessage; false when the device can't answer it
        protected abstract bool HandleDeviceMessage(IMessage message);
    }
}
