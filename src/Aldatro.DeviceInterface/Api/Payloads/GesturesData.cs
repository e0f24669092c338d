/*
 * Timestamped batch of gestures; the timestamp comes from TimestampedData.
 */
namespace Aldatro.DeviceInterface.Api.Payloads {

    public class GesturesData : TimestampedData {

        internal GesturesData() {}

        public Gesture[] Gestures { get; internal set; }
    }
}
