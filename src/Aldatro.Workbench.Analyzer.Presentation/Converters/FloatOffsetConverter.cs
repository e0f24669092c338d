using Aldatro.Common.Presentation.ValueConverters;

namespace Aldatro.Workbench.Analyzer.Presentation.Converters
{
    /// <summary>
    /// Shifts a bound float by a fixed Offset, e.g. 10 with Offset -2 gives 8.
    /// </summary>
    public class FloatOffsetConverter : ValueConverterBase<float, float>
    {
        public float Offset { get; set; }

        #region Overrides of ValueConverterBase<float,float>

        /// <summary>
        /// Converts the specified value.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        public override float Convert(float value)
        {
            return value + Offset;
        }

        #endregion
    }
}
