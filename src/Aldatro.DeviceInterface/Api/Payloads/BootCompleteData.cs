/*
 * Payload with no fields; its type alone carries the meaning.
 */
using Aldatro.DeviceInterface.Api.Payloads;

namespace Aldatro.DeviceInterface.Api.Payloads {
    public class BootCompleteData {

        public BootCompleteData() {
        }
    }
}
