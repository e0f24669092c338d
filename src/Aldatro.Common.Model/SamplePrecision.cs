/*
 * Sample bit depths whose values equal the bit count; TwelveBits is an alias of Precision12Bits.
 */
using System;

namespace Aldatro.Common.Model
{
    [Flags]
    [Obsolete("Use Aldatro.Common.Model.SignalSample.Precision's descendants instead.")]
    public enum SamplePrecision : byte
    {
        Precision8Bits = 8,

        Precision12Bits = 12,

        Precision16Bits = 16,

        TwelveBits = Precision12Bits,
    }
}
