using Aldatro.Common.Model.Channels;

namespace Aldatro.Workbench.ProductionTools.Model
{
    /// <summary>
    ///   The averaged signal of one hotspot in one direction, as the signal test measured it.
    /// </summary>
    public class AirSensorProductionHotspotSignal
    {
        /// <summary>
        /// Value is the frame average cut down to a whole number. HandleSignals gives each instance
        /// exactly one direction, Forward or Backward.
        /// </summary>
        public AirSensorProductionHotspotSignal(double x, HotspotPdDirection direction, ushort value)
        {
            X = x;
            Direction = direction;
            Value = value;
        }

        /// <summary>
        ///   Gets the hotspot's position along the sensor (the vcsel index).
        /// </summary>
        public double X { get; }

        public HotspotPdDirection Direction { get; }

        public ushort Value { get; }
    }
}
