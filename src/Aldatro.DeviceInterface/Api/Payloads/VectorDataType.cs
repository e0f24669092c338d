/*
 * A vector's element type: unsigned or signed, of 8, 12 or 16 bits.
 */
namespace Aldatro.DeviceInterface.Api.Payloads {

    public enum VectorDataType {
        uint8,
        int8,
        uint12,
        int12,
        uint16,
        int16
    }
}
