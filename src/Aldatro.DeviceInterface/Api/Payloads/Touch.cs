/*
 * One reported touch: id, event kind, X/Y/Z position and size, plus orientation, confidence and
 * pressure as doubles. With no declared constructor, callers can create instances, but only this
 * assembly can set values.
 */
using TouchEvent = Aldatro.Common.Model.TouchEvent;

namespace Aldatro.DeviceInterface.Api.Payloads {

    public class Touch {

        public int Id { get; internal set; }

        public TouchEvent Event { get; internal set; }

        public int X { get; internal set; }

        public int Y { get; internal set; }

        public int Z { get; internal set; }

        public int SizeX { get; internal set; }

        public int SizeY { get; internal set; }

        public int SizeZ { get; internal set; }

        public double Orientation { get; internal set; }

        public double Confidence { get; internal set; }

        public double Pressure { get; internal set; }
    }
}
