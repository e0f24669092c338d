/*
 * Wraps the RawData of an LED levels reading; filled only inside this assembly.
 */
using Aldatro.DeviceInterface.Api.Payloads;

namespace Aldatro.DeviceInterface.Api.Payloads {

    public class LedLevelsData {

        internal LedLevelsData() {}

        public RawData RawData { get; internal set; }
    }
}
