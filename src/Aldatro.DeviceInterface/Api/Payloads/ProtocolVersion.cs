/*
 * The protocol versions the program knows; only 1.0 is listed.
 */
namespace Aldatro.DeviceInterface.Api.Payloads {

    public enum ProtocolVersion {
        Protocol1_0
    }
}
