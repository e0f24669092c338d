using System.Windows;
using Aldatro.Common;

namespace Aldatro.Workbench.Analyzer.Presentation.ViewModels
{
    /// <summary>
    /// The region being dragged out on the grid canvas to select items: from where the drag began to where it is now.
    /// </summary>
    public class SelectionRegionViewModel : ObservableBase
    {
        /// <summary>
        /// The start point is fixed at construction. Only the end point follows the drag and raises
        /// change notification.
        /// </summary>
        private double x1;
        private double y1;

        public SelectionRegionViewModel(double x0, double y0, double x1, double y1)
        {
            X0 = x0;
            Y0 = y0;
            this.x1 = x1;
            this.y1 = y1;
        }

        public double X0 { get; }

        public double Y0 { get; }

        public double X1
        {
            get { return x1; }
            set { SetPropertyBackingField(ref x1, value); }
        }

        public double Y1
        {
            get { return y1; }
            set { SetPropertyBackingField(ref y1, value); }
        }

        /// <summary>
        /// Rect built from two points normalises the corners, so dragging up or left still gives a
        /// non-negative width and height.
        /// </summary>
        public Rect GetRect()
        {
            return new Rect(new Point(X0, Y0), new Point(X1, Y1));
        }
    }
}
