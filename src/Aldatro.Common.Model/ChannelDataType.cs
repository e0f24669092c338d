using System;

namespace Aldatro.Common.Model
{
    /// <summary>Enumeration of reported data types.</summary>
    [Flags]
    public enum ChannelDataType
    {
        /// <summary>The channel contains LED levels received from the digitizer.</summary>
        LedLevels = 1,

        /// <summary>The channel contains PD signals received from the digitizer.</summary>
        PdSignals = 2,

        /// <summary>The channel contains object detections received from the digitizer.</summary>
        Detection = 4,

        /// <summary>The channel contains gestures received from the digitizer.</summary>
        Gestures = 8,

        /// <summary>
        /// Aliases share values: Gesture, GestureData and Int32 are all 8. ToString and switch
        /// cannot tell them apart.
        /// </summary>
        Gesture = Gestures,

        Signals = 16,

        SignalsFormat = Signals,

        BaseLine = 128,

        ServiceData = 256,

        Tracking = 512,

        TrackingData = Tracking,

        SecondaryTrackingData = 2048,

        GestureData = Gestures,

        RawTouchData = 8192,

        Coordinates = Tracking,

        VirtualCoordinates = 65536,

        ImageMetadata = Signals,

        VirtualImageMetadata = 262144,

        /// <summary>
        /// Int32, String and HexString reuse the Gestures, Tracking and Signals bits.
        /// </summary>
        Int32 = Gestures,

        String = Tracking,

        HexString = Signals,
    }
}
