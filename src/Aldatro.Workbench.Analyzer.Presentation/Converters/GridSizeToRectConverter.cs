/*
 * Turns a grid cell size into a square Rect at the origin; for example 16 gives (0, 0, 16, 16).
 */
using System;
using System.Windows;
using Aldatro.Common.Presentation.ValueConverters;

namespace Aldatro.Workbench.Analyzer.Presentation.Converters
{
    public class GridSizeToRectConverter : ValueConverterBase<double, Rect>
    {
        public override Rect Convert(double value)
        {
            return new Rect(0, 0, value, value);
        }
    }
}
