/*
 * Keeps a five-second sliding window of samples for a chart, with x in milliseconds since Setup
 * and y the sample value. Setup fixes the y range from zero to the precision's maximum, sets the
 * colours and starts the stopwatch. Each AddSignalValue appends a point, drops the oldest points
 * beyond the window and moves the x range to start at the oldest point that remains.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Aldatro.Common.Model;
using Aldatro.Common.PresentationModel.ViewModels;

namespace Aldatro.Workbench.Analyzer.PresentationModel.ViewModels
{
    // Provides view-model backing for a time chart that accumulates signal samples
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class SignalGraphViewModel : PresentableViewModelBase<object>
    {
        public SamplePrecision Precision { get; private set; }

        private Color deepColor;
        public Color DeepColor
        {
            get => deepColor;
            private set => SetPropertyBackingField(ref deepColor, value);
        }

        private Color lightColor;
        public Color LightColor
        {
            get => lightColor;
            private set => SetPropertyBackingField(ref lightColor, value);
        }

        private double minX = 0.0;
        public double MinX
        {
            get => minX;
            private set => SetPropertyBackingField(ref minX, value);
        }

        private double minY = 0.0;
        public double MinY
        {
            get => minY;
            private set => SetPropertyBackingField(ref minY, value);
        }

        private double maxX = 1.0;
        public double MaxX
        {
            get => maxX;
            private set => SetPropertyBackingField(ref maxX, value);
        }

        private double maxY = 1.0;
        public double MaxY
        {
            get => maxY;
            private set => SetPropertyBackingField(ref maxY, value);
        }

        private Point[] points = new Point[0];
        public Point[] Points
        {
            get => points;
            private set => SetPropertyBackingField(ref points, value);
        }

        private readonly Stopwatch stopwatch = new Stopwatch();

        public void Setup(SamplePrecision precision, Color deepColor, Color lightColor)
        {
            Precision = precision;
            MinY = 0.0;
            MaxY = Precision.GetMaxValue();

            DeepColor = deepColor;
            LightColor = lightColor;

            stopwatch.Start();
        }

        public void AddSignalValue(int value)
        {
            // Works on a copy and publishes a new array, so Points becomes a new instance with
            // every sample.
            var points = this.points.ToList();

            points.Add(new Point(stopwatch.ElapsedMilliseconds, value));

            double maxDuration = 5000.0;

            double duration = points.Last().X;
            // With points at 0, 3000 and 6000 ms, 6000 - 0 exceeds 5000, so 0 is dropped, while
            // 6000 - 3000 does not; MinX becomes 3000 and MaxX 8000. The newest point is never
            // dropped.
            while (duration - points[0].X > maxDuration)
            {
                points.RemoveAt(0);
            }

            MinX = points.First().X;
            // The x range is always 5000 wide, even while the window is still filling.
            MaxX = MinX + maxDuration;

            Points = points.ToArray();
        }
    }
}
