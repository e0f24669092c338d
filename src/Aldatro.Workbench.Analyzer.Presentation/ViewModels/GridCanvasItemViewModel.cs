/*
 * Wraps a positionable model for placement on a grid canvas, passing X and Y straight through to
 * the model while keeping size and selection in its own fields set through
 * SetPropertyBackingField.
 */
using System.Windows;
using Aldatro.Common.PresentationModel.ViewModels;
using Aldatro.Workbench.Analyzer.PresentationModel.ViewModels;

namespace Aldatro.Workbench.Analyzer.Presentation.ViewModels
{
    public class GridCanvasItemViewModel : ViewModelBase<IPositionable>
    {
        private double width;
        private double height;
        private bool isSelected;
        public GridCanvasItemViewModel(IPositionable item) : base(item)
        {
            // New items start at 32 by 32 regardless of the model.
            Width = 32;
            Height = 32;
        }

        public double X
        {
            get { return Model.X; }
            set { Model.X = value; }
        }

        public double Y
        {
            get { return Model.Y; }
            set { Model.Y = value; }
        }

        /// <summary>
        /// Composes and splits X and Y, so setting Position writes both coordinates to the model, X
        /// first.
        /// </summary>
        public Vector Position
        {
            get { return new Vector(X, Y); }
            set
            {
                X = value.X;
                Y = value.Y;
            }
        }

        public double Width
        {
            get { return width; }
            set { SetPropertyBackingField(ref width, value); }
        }

        public double Height
        {
            get { return height; }
            set { SetPropertyBackingField(ref height, value); }
        }

        public bool IsSelected
        {
            get { return isSelected; }
            set { SetPropertyBackingField(ref isSelected, value); }
        }

        /// <summary>
        /// Flips IsSelected through its setter.
        /// </summary>
        public void ToggleSelection()
        {
            IsSelected = !IsSelected;
        }
    }
}
