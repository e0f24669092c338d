/*
 * Wraps one hotspot signal with a caller-supplied index so a plot can draw it as a scatter point,
 * and exposes its direction and X as text.
 */
using System;
using Aldatro.Common.PresentationModel.ViewModels;
using Aldatro.Workbench.ProductionTools.Model;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;

namespace Aldatro.Workbench.ProductionTools.PresentationModel
{
    public class SignalGraphDataPoint : IScatterPointProvider
    {
        public SignalGraphDataPoint(int index, AirSensorProductionHotspotSignal signal)
        {
            Index = index;
            SignalData = signal;
        }

        public AirSensorProductionHotspotSignal SignalData { get; set; }

        public int Index { get; set; }

        public string Direction => SignalData.Direction.ToString();

        public string VcselIndex => SignalData.X.ToString();

        /// <summary>
        /// The point's X is the caller's Index, not SignalData.X. Y is the signal value, and
        /// SignalData.X appears only as the VcselIndex text.
        /// </summary>
        public ScatterPoint GetScatterPoint()
        {
            return new ScatterPoint(Index, SignalData.Value);
        }
    }
}
