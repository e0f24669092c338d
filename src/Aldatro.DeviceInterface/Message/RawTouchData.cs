/*
 * Holds timestamped raw touch data as a jagged byte array.
 */
namespace Aldatro.DeviceInterface.Message
{
    using Aldatro.DeviceInterface.Api.Payloads;

    internal class RawTouchData : TimestampedData
    {
        public byte[][] Data { get; internal set; }
    }
}
