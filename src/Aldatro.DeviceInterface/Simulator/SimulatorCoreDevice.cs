using Aldatro.DeviceInterface.Api.Device;
using Aldatro.DeviceInterface.Message;
using Aldatro.Common.Model.Enums;

namespace Aldatro.DeviceInterface.Simulator
{
    // a simulator for the Core zForce module: touches, gestures, signals and LED levels
    class SimulatorCoreDevice : SimulatorzForceDevice
    {
        /// <summary>
        /// This channel is kept in a field, unlike the others, because a diagnostics write sets its
        /// fixed strength.
        /// </summary>
        private readonly LedLevelChannel ledLevels = new LedLevelChannel(50);

        // the diagnostics settings a request reads; the fixed strength, once written, is the level of every LED
        private readonly DiagnosticsSettingsData diagnosticsSettings = new DiagnosticsSettingsData { RawSignalFiltering = true, CalibrationStorageAreaInUse = 0, SignalMaximum = false };

        public SimulatorCoreDevice(Simulator simulator, int address) : base(simulator, address)
        {
            StreamingChannels.Add(new GestureChannel(50));
            StreamingChannels.Add(new SignalChannel(50));
            StreamingChannels.Add(ledLevels);
        }

        // eight axes of eight signals, as the SignalChannel sends
        protected override int[] SignalsPerAxis
        {
            // A new array is built on each read. Eight axes of 8 give 64 signals, reported as 4
            // LEDs and 4 PDs per axis.
            get { return new[] { 8, 8, 8, 8, 8, 8, 8, 8 }; }
        }

        public override DeviceAddress GetDeviceAddress()
        {
            return new DeviceAddress(DeviceType.Core, Address);
        }

        protected override bool HandleDeviceMessage(IMessage message)
        {
            // Only diagnostics settings addressed to this device are handled here. Everything
            // else, diagnostics for another address included, goes to the base.
            if (message.PayloadType != PayloadType.DiagnosticsSettings || !message.DeviceAddress.Equals(GetDeviceAddress()))
                return base.HandleDeviceMessage(message);

            // Merging first means a write that leaves the fixed strength out keeps the stored one
            // for the LEDs.
            Merge(diagnosticsSettings, message.Payload);
            ledLevels.FixedStrength = diagnosticsSettings.FixedStrength;
            // The answer is the whole stored setting, not just the fields written.
            Simulator.SendMessage(Response(PayloadType.DiagnosticsSettings, diagnosticsSettings));
            return true;
        }
    }
}
