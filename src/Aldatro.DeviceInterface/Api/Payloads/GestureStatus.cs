/*
 * The stage a gesture is in: start, update, end or detection.
 */
namespace Aldatro.DeviceInterface.Api.Payloads {

    public enum GestureStatus {
        Start,
        Update,
        End,
        Detection
    }
}
