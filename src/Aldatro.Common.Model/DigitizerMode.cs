using System;

namespace Aldatro.Common.Model
{
    /// <summary>A combined mode of operation for digitizer device.</summary>
    [Flags]
    public enum DigitizerMode
    {
        /// <summary>Digitizer emits raw PD signals.</summary>
        PdSignals = 0x00,

        /// <summary>Digitizer detects raw touches.</summary>
        Detection = 0x01,

        /// <summary>Digitizer detects gestures.</summary>
        Gestures = 0x02,

        /// <summary>Digitizer emits raw LED levels.</summary>
        LedLevels = 0x03,

        /// <summary>Digitizer runs HID mode emitting standard and touch HID reports.</summary>
        DetectionHid = 0x04,

        /// <summary>
        /// An alias of Gestures (2).
        /// </summary>
        Gesture = Gestures,

        None = 0x05,

        HidPositionDetection = 0x07,

        Tracking = 0x09,

        VirtualPoints = 0x0B,
    }
}
