using System;
using System.Linq;
using Aldatro.DeviceInterface.Api.Device;
using Aldatro.DeviceInterface.Message;
using Aldatro.Common.Model.Enums;

namespace Aldatro.DeviceInterface.Simulator
{
    // a simulator for the Lighting module: beside a core device (a rim) 64 RGB LEDs, else (a switch) 6 monochrome ones,
    // as the Lighting Control lays them out; it keeps the color bytes of each LED and the global intensity
    class SimulatorLightingDevice:SimulatorDevice
    {
        public SimulatorLightingDevice(Simulator simulator, int address):base(simulator,address)
        {
            // This is decided once, from the devices added so far. Simulator adds lighting devices
            // after every core device, so any core device makes this a rim.
            var rim = simulator.Devices.OfType<SimulatorCoreDevice>().Any();
            BytesPerLed = rim ? 3 : 1;
            // A rim holds 64 × 3 = 192 bytes, a switch 6 × 1 = 6.
            State = new byte[(rim ? 64 : 6) * BytesPerLed];
        }

        public int BytesPerLed { get; }

        public byte[] State { get; }

        public float GlobalIntensity { get; private set; } = 1;

        public override DeviceAddress GetDeviceAddress()
        {
            return new DeviceAddress(DeviceType.Lighting, Address);
        }

        protected override bool HandleDeviceMessage(IMessage message)
        {
            if (message.PayloadType != PayloadType.Lighting)
                return false;

            // the LEDs whose bit the bitmask sets take their color bytes from the state
            var lighting = (LightingData)message.Payload;
            for (var led = 0; led < State.Length / BytesPerLed; led++)
            {
                // LED n is bit n % 8 of byte n / 8, lowest bit first, and reads the same offset in
                // the request's state. For a rim, LED 10 is bit 2 of byte 1 and takes bytes 30 to
                // 32. LEDs past the bitmask or past the state's end keep their bytes.
                if (led / 8 < lighting.Bitmask.Length && (lighting.Bitmask[led / 8] & (1 << (led % 8))) != 0 && (led + 1) * BytesPerLed <= lighting.State.Length)
                    Array.Copy(lighting.State, led * BytesPerLed, State, led * BytesPerLed, BytesPerLed);
            }

            // A null intensity keeps the previous one.
            GlobalIntensity = lighting.GlobalIntensity ?? GlobalIntensity;
            // The answer is an ack with no payload.
            Simulator.SendMessage(Response<object>(PayloadType.Ack, null));
            return true;
        }
    }
}
