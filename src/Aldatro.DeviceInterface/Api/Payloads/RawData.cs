/*
 * Timestamped raw samples split per axis. Each axis pairs its unsigned 16-bit samples with a
 * resolution in bits, and both are supplied together at construction.
 */
namespace Aldatro.DeviceInterface.Api.Payloads {

    public class CoreSignalAxis {

        internal CoreSignalAxis(int resolutionBits, ushort[] data) {
            this.ResolutionBits = resolutionBits;
            this.Data = data;
        }

        public int ResolutionBits { get; internal set; }

        public ushort[] Data { get; internal set; }
    }

    public class RawData : TimestampedData {

        public CoreSignalAxis[] Axes { get; internal set; }
    }
}
