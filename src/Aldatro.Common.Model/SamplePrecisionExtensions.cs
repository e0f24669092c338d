using Aldatro.Common.Model;

/// <summary>
/// Extension class for <see cref="SamplePrecision"/>.
/// </summary>
public static class SamplePrecisionExtensions
{
    /// <summary>
    /// Returns maximum value of item with given precision.
    /// </summary>
    /// <param name="self">The self.</param>
    /// <returns></returns>
    public static int GetMaxValue(this SamplePrecision self)
    {
        switch (self)
        {
            case SamplePrecision.Precision8Bits:
                return 256;

            case SamplePrecision.Precision12Bits:
                return 4096;

            case SamplePrecision.Precision16Bits:
                return 65536;

            default:
                return 256;
        }
    }
}
