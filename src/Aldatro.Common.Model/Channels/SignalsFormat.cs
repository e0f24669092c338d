using System;

namespace Aldatro.Common.Model.Channels
{
    /// <summary>
    /// Bit flags that combine, so Axes | Hotspots gives 0x03.
    /// </summary>
    [Flags]
    public enum SignalsFormat : byte
    {
        /// <summary>
        /// Flags axes output.
        /// </summary>
        Axes = 0x01,

        /// <summary>
        /// Flags hotspots output.
        /// </summary>
        Hotspots = 0x02,
    }
}
