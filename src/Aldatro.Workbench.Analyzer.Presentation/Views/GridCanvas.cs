using System.Windows;
using System.Windows.Controls;

namespace Aldatro.Workbench.Analyzer.Presentation.Views
{
    /// <summary>
    /// The canvas the signal views are laid out on, drawn at its zoom.
    /// </summary>
    public class GridCanvas : Canvas
    {
        /// <summary>
        /// Defaults to 1.0. There is no change callback, so setting Zoom does not by itself
        /// re-layout or redraw the canvas.
        /// </summary>
        public static readonly DependencyProperty ZoomProperty =
            DependencyProperty.Register("Zoom", typeof(double), typeof(GridCanvas), new PropertyMetadata(1.0));

        public double Zoom
        {
            get { return (double)GetValue(ZoomProperty); }
            set { SetValue(ZoomProperty, value); }
        }
    }
}
