using System.Windows.Controls;
using System.Windows.Shapes;

namespace Aldatro.Workbench.Analyzer.Presentation.Views
{
    /// <summary>
    /// A canvas holding the ellipse that the tracking visualizer draws for a touch.
    /// </summary>
    public class EllipseCanvas : Canvas
    {
        public EllipseCanvas()
        {
            // The ellipse is the first child, so anything added later draws on top of it.
            Ellipse = new Ellipse();
            Children.Add(Ellipse);
        }

        public Ellipse Ellipse { get; }
    }
}
