/*
 * Timestamped set of touches delivered together.
 */
namespace Aldatro.DeviceInterface.Api.Payloads {

    public class TouchData : TimestampedData {

        internal TouchData() {}

        public Touch[] Touches { get; internal set; }
    }
}
