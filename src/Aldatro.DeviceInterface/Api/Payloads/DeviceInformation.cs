/*
 * Describes a device's physical width and height and its signal axes, with per-axis counts of
 * signals, LEDs and PDs and their placements. Properties can be set only inside this assembly.
 */
namespace Aldatro.DeviceInterface.Api.Payloads {

    public class DeviceInformation {

        internal DeviceInformation() {
        }

        public Version ProductVersion { get; internal set; }

        public int PhysicalWidth { get; internal set; }

        public int PhysicalHeight { get; internal set; }

        public int NumSignalAxes { get; internal set; }

        public int[] NumSignalsPerAxis { get; internal set; }

        public int[] NumLedsPerAxis { get; internal set; }

        public int[] NumPdsPerAxis { get; internal set; }

        public LedPdPlacement[] LedPdPlacementPerAxis { get; internal set; }
    }
}
