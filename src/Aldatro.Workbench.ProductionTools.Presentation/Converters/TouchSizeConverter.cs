using System;
using System.Linq;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace Aldatro.Workbench.ProductionTools.Presentation.Converters
{
    /// <summary>
    /// Maps a size on the canvas to sensor units from values size, canvasSize and sensorSize in
    /// that order.
    /// </summary>
    public class TouchSizeConverter : MarkupExtension, IMultiValueConverter
    {
        public object Convert(
            object[] values,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            // A non-double value yields a boxed int 0.
            if (!values.All(v => v is double))
            {
                return 0;
            }

            // Needs at least three values; with no try block here, fewer values throw instead of
            // giving 0.
            var numbers = values.Select(v => (double)v).ToArray();

            var size = numbers[0];
            var canvasSize = numbers[1];
            var sensorSize = numbers[2];

            // 50 on a 400 canvas with sensor size 1000 gives 125.
            return size / canvasSize * sensorSize;
        }

        public object[] ConvertBack(
            object value,
            Type[] targetTypes,
            object parameter,
            CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #region Overrides of MarkupExtension

        /// <summary>
        /// When implemented in a derived class, returns an object that is provided as the
        /// value of the target property for this markup extension.
        /// </summary>
        /// <returns>
        /// The object value to set on the property where the extension is applied.
        /// 
        /// </returns>
        /// <param name="serviceProvider">A service provider helper that can provide services for the markup extension.
        ///                 </param>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        #endregion
    }
}
