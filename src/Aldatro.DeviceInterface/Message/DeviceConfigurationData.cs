/*
 * Holds the device configuration settings for a request. Each value is nullable so any setting can
 * be left unset, and the setters are internal, so only this library fills the object.
 */
namespace Aldatro.DeviceInterface.Message
{
    public class DeviceConfigurationData
    {
        internal DeviceConfigurationData()
        {
        }

        public int? NumberOfTrackedTouches { get; internal set; }

        public int? TrackingMinDistanceMove { get; internal set; }

        public SubTouchActiveArea SubTouchActiveArea { get; internal set; }

        public int? ReferenceSignalConfig { get; internal set; }

        public SizeRestriction SizeRestriction { get; internal set; }

        public DetectionMode? DetectionMode { get; internal set; }

        public int? NumberOfReportedTouches { get; internal set; }
        
        public HidDisplaySize HidDisplaySize { get; internal set; }

        /// <summary>
        /// HexGenerator.GetDeviceConfigurationMessage has no parameter for this property, so it
        /// stays null in the messages it builds.
        /// </summary>
        public FloatingProtection FloatingProtection { get; internal set; }
    }
}
