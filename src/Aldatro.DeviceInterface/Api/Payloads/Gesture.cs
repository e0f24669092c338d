/*
 * One gesture's status, id, type, origin, size and movement delta, all as integers. It is created
 * and filled only inside this assembly and reaches callers through GesturesData.
 */
namespace Aldatro.DeviceInterface.Api.Payloads {

    public class Gesture {

        internal Gesture() {}

        public GestureStatus Status { get; internal set; }

        public int Id { get; internal set; }

        public GestureType Type { get; internal set; }

        public int OriginX { get; internal set; }

        public int OriginY { get; internal set; }

        public int SizeX { get; internal set; }

        public int SizeY { get; internal set; }

        public int DeltaX { get; internal set; }

        public int DeltaY { get; internal set; }
    }
}
