/*
 * Wraps one RawData sample; only this assembly creates or fills it.
 */
using Aldatro.DeviceInterface.Api.Payloads;

namespace Aldatro.DeviceInterface.Api.Payloads {

    public class CoreSignalsData {

        internal CoreSignalsData() {}

        public RawData RawData { get; internal set; }
    }
}
