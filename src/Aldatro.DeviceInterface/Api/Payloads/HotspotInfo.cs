/*
 * One cell of a signal layout grid, holding its fixed X and Y position and the PD signal indices
 * that reach it. AddForwardPd and AddBackPd store an index and widen PdDirection from None to one
 * direction. Adding the other direction afterwards gives ForwardAndBack.
 */
namespace Aldatro.DeviceInterface.Api.Payloads {

    public class HotspotInfo {

        internal HotspotInfo(int x, int y) {
            this.X = x;
            this.Y = y;
        }

        public PdDirection PdDirection { get; set; }

        public int SignalIndexForward { get; set; }

        public int SignalIndexBack { get; set; }

        public int X { get; }

        public int Y { get; }

        internal void AddForwardPd(int signalIndex) {
            this.PdDirection = this.PdDirection == PdDirection.None ? PdDirection.Forward : PdDirection.ForwardAndBack;
            this.SignalIndexForward = signalIndex;
        }

        internal void AddBackPd(int signalIndex) {
            this.PdDirection = this.PdDirection == PdDirection.None ? PdDirection.Back : PdDirection.ForwardAndBack;
            this.SignalIndexBack = signalIndex;
        }
    }
}
