using Aldatro.Common.Presentation.ValueConverters;

namespace Aldatro.Workbench.Analyzer.Presentation.Converters
{
    /// <summary>
    /// Shifts a bound double by a fixed Offset, e.g. 10 with Offset -2 gives 8.
    /// </summary>
    public class DoubleOffsetConverter : ValueConverterBase<double, double>
    {
        public double Offset { get; set; }

        #region Overrides of ValueConverterBase<double,double>

        /// <summary>
        /// Converts the specified value.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        public override double Convert(double value)
        {
            return value + Offset;
        }

        #endregion
    }
}
