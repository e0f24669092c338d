using System.Windows.Media;
using System.Windows.Shapes;

namespace Aldatro.Workbench.Analyzer.Presentation.Views
{
    /// <summary>
    /// An ellipse canvas with a crosshair through the ellipse's centre.
    /// </summary>
    public class CrosshairEllipseCanvas : EllipseCanvas
    {
        public CrosshairEllipseCanvas()
        {
            // Added after the base ellipse, so the lines draw over it. Their coordinates are not
            // set here; they have zero length until positioned.
            HorizontalLine = new Line { Stroke = Brushes.Black };
            VerticalLine = new Line { Stroke = Brushes.Black };
            Children.Add(HorizontalLine);
            Children.Add(VerticalLine);
        }

        public Line HorizontalLine { get; }

        public Line VerticalLine { get; }
    }
}
