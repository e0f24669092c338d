/*
 * Maps a signal level to a shade of green, with red and blue left at zero.
 */
using System.Windows.Media;
using Aldatro.Common.Presentation.ValueConverters;

namespace Aldatro.Workbench.Analyzer.Presentation.Converters
{
    public class SignalToColorConverter : ValueConverterBase<double, Color>
    {
        #region Overrides of ValueConverterBase<double,Color>

        /// <summary>
        /// Converts the specified value.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        public override Color Convert(double value)
        {
            // Scales the level to the byte range and truncates; for example 0.5 gives 127.5, which
            // becomes 127.
            var grayValue = (byte)(value * 255);

            return Color.FromRgb(0, grayValue, 0);
        }

        #endregion
    }
}
