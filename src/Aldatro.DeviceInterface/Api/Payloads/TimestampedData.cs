/*
 * Base for payloads stamped with a time; only this assembly sets Timestamp.
 */
namespace Aldatro.DeviceInterface.Api.Payloads {

    public abstract class TimestampedData {

        public long Timestamp { get; internal set; }
    }
}
