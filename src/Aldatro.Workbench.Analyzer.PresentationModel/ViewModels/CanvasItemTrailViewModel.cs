/*
 * Exposes a read-only view of a CanvasItemViewModel's position, size, colour and timestamp, for
 * use as a trail entry. Each property reads through to the wrapped item every time it is accessed,
 * so no values are captured at construction.
 */
using System;
using System.Windows.Media;

namespace Aldatro.Workbench.Analyzer.PresentationModel.ViewModels
{
    public class CanvasItemTrailViewModel
    {
        public CanvasItemTrailViewModel(CanvasItemViewModel canvasItemViewModel)
        {
            this.canvasItemViewModel = canvasItemViewModel;
        }

        public double X
        {
            get { return canvasItemViewModel.X; }
        }

        public double Y
        {
            get { return canvasItemViewModel.Y; }
        }

        public double Width
        {
            get { return canvasItemViewModel.Width; }
        }

        public double Height
        {
            get { return canvasItemViewModel.Height; }
        }

        public Color Color
        {
            get { return canvasItemViewModel.Color; }
        }

        public DateTime Timestamp
        {
            get { return canvasItemViewModel.Timestamp; }
        }

        #region Private Variables

        /// <summary>
        /// The only state in this class; all six properties delegate to it.
        /// </summary>
        private CanvasItemViewModel canvasItemViewModel;

        #endregion
    }
}
