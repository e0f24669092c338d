/*
 * The kinds of gesture: a tap, or a flick left or right.
 */
namespace Aldatro.DeviceInterface.Api.Payloads {

    public enum GestureType {
        Tap,
        FlickLeft,
        FlickRight
    }
}
