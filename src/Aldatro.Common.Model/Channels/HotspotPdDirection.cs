using System;

namespace Aldatro.Common.Model.Channels
{
    /// <summary>
    /// Both is Forward | Back, so bit tests work. HasFlag(None) is always true because None is 0.
    /// </summary>
    [Flags]
    public enum HotspotPdDirection : byte
    {
        /// <summary>
        /// Can be used as an invalid result.
        /// </summary>
        None = 0x00,

        /// <summary>
        /// Refers to the 1st of both.
        /// </summary>
        Forward = 0x01,

        /// <summary>
        /// Refers to the 2nd of both.
        /// </summary>
        Back = 0x02,

        /// <summary>
        /// Refers to both.
        /// </summary>
        Both = Forward | Back,

        /// <summary>
        /// The 1st of both (<see cref="Forward"/>).
        /// </summary>
        Pd1 = Forward,

        /// <summary>
        /// An alias of Back, so it serializes to the same byte.
        /// </summary>
        Backward = Back,
    }
}
