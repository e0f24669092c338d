/*
 * Defines the drawable pieces of the touch test view: titled coloured rectangles, a plain bounds
 * rectangle, a touch marker and a smaller trail marker. A touch marker maps its touch location
 * from sensor coordinates into view coordinates. It does this with a scaling factor and two
 * offsets fixed at construction, and exposes both the centre and the top-left corner of a box
 * centred there. A trail marker reads the same internal scaling and offset fields from the touch
 * marker it wraps. It therefore sits at the same centre at half the size, and shares its colour
 * with that touch marker.
 */
using Aldatro.Common.Model;
using Aldatro.Common.PresentationModel.ViewModels;
using Aldatro.Workbench.ProductionTools.PresentationModel.ViewModels;
using System;
using System.Windows.Media;

namespace Aldatro.Workbench.ProductionTools.PresentationModel.ViewModels
{
    public class SubArea
    {
        public SubArea(string title)
        {
            Title = title;
        }

        public SubArea(string title, double x, double y, double width, double height, Color color)
        {
            Title = title;
            X = x;
            Y = y;
            Width = width;
            Height = height;
            Color = color;
        }

        /// <summary>
        /// Copies only the geometry; Title stays null and Color keeps its default value.
        /// </summary>
        public SubArea(SubArea area)
        {
            X = area.X;
            Y = area.Y;
            Width = area.Width;
            Height = area.Height;
        }

        /// <summary>
        /// Narrows each double to float for System.Drawing, so large or very precise values lose
        /// precision.
        /// </summary>
        public System.Drawing.RectangleF GetRectangleF()
        {
            return new System.Drawing.RectangleF((float)X, (float)Y, (float)Width, (float)Height);
        }

        public string Title { get; set; }

        public double X { get; set; }

        public double Y { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }

        public Color Color { get; set; }
    }

    public class DeviceBoundsViewModel
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
    }

    public class TrackingTouchViewModel : ViewModelBase<Touch>
    {
        internal readonly double offsetX;
        internal readonly double offsetY;
        internal readonly double scaling;

        public TrackingTouchViewModel(Touch touch, double width, double height, double scaling, Color color, DateTime timestamp, double offsetX = 0d, double offsetY = 0d)
            : base(touch)
        {
            this.offsetX = offsetX;
            this.offsetY = offsetY;
            this.scaling = scaling;
            this.Color = color;
            this.Timestamp = timestamp;
            Width = width;
            Height = height;
        }

        public Color Color { get; set; }

        public DateTime Timestamp { get; }

        /// <summary>
        /// Top-left corner of a Width x Height box centred on the mapped touch; e.g. scaling 2,
        /// Location.X 10, offsetX 5 and Width 4 give CenterX 25 and X 23.
        /// </summary>
        public double X => scaling * Model.Location.X + offsetX - Width / 2;
        public double Y => scaling * Model.Location.Y + offsetY - Height / 2;

        public double CenterX => scaling * Model.Location.X + offsetX;
        public double CenterY => scaling * Model.Location.Y + offsetY;

        public double Width { get; }
        public double Height { get; }

    }

    public class TrackingTouchTrailViewModel
    {
        public TrackingTouchTrailViewModel(TrackingTouchViewModel touchViewModel)
        {
            TouchViewModel = touchViewModel;
        }

        public double X => TouchViewModel.scaling * TouchViewModel.Model.Location.X + TouchViewModel.offsetX - Width / 2;
        public double Y => TouchViewModel.scaling * TouchViewModel.Model.Location.Y + TouchViewModel.offsetY - Height / 2;

        public double CenterX => TouchViewModel.scaling * TouchViewModel.Model.Location.X + TouchViewModel.offsetX;
        public double CenterY => TouchViewModel.scaling * TouchViewModel.Model.Location.Y + TouchViewModel.offsetY;

        /// <summary>
        /// Half the touch marker's size; X and Y subtract half of this, so the trail box stays
        /// centred on the same point as the touch box.
        /// </summary>
        public double Width => TouchViewModel.Width / 2;
        public double Height => TouchViewModel.Height / 2;

        /// <summary>
        /// Writes through to the wrapped touch marker, so recolouring a trail entry also recolours
        /// that marker.
        /// </summary>
        public Color Color { get => TouchViewModel.Color; set => TouchViewModel.Color = value; }

        public DateTime Timestamp => TouchViewModel.Timestamp;

        public TrackingTouchViewModel TouchViewModel { get; }
    }
}
