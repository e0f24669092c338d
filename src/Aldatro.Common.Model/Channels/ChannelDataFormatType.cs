using System;

namespace Aldatro.Common.Model.Channels
{
    /// <summary>
    /// Values are ordinal, not bits. Gestures (3) equals Signals | Detection, so HasFlag(Signals)
    /// also matches Gestures. Compare with == instead.
    /// </summary>
    [Flags]
    public enum ChannelDataFormatType : byte
    {
        /// <summary>
        /// New descriptors default to this value.
        /// </summary>
        Unknown = 0,

        Signals = 0x01,

        Detection = 0x02,

        Gestures = 0x03,

        // The robot measurement's names (Aldatro.Workbench.RobotTools.Model): its sample stores ZForce/Json/ZForceGestureContacts, its data file handler and context read them as these kinds
        ObjectTracking = Detection,

        Json = Signals,

        ZForce = Detection,

        ZForceGestureContacts = Gestures,

        // The robot measurement test section's (Aldatro.Workbench.RobotTools.PresentationModel) formats of String, HexString and Int32 channels, the names it has for Tracking, Signals and Gesture
        Xml = Detection,

        Binary = Signals,

        Normal = Gestures,

        SignalsFormat = Signals,
    }
}
