/*
 * Plain data holders grouping values for touch mode, snapping, double-click prevention, floating
 * protection and an I2C address. Every property starts as null, so an instance can carry any
 * subset of values.
 */
namespace Aldatro.DeviceInterface.Message
{
    public class SnappingDistance
    {
        public SnappingDistance() { }

        public int? Inner { get; set; }

        public int? Outer { get; set; }
    }

    public class I2CAddressData
    {
        public I2CAddressData() { }

        public int? Address { get; set; }
    }

    public class DoubleClickPreventionData
    {
        public DoubleClickPreventionData() { }

        public bool? Enabled { get; set; }

        public int? Time { get; set; }

        public int? Radius { get; set; }
    }

    public class SnappingFilterData 
    {
        public SnappingFilterData() { }

        public bool? Enabled { get; set; }

        /// <summary>
        /// Each edge has its own SnappingDistance, and a null edge differs from one whose Inner and
        /// Outer are null.
        /// </summary>
        public SnappingDistance Left { get; set; }

        public SnappingDistance Right { get; set; }

        public SnappingDistance Top { get; set; }

        public SnappingDistance Bottom { get; set; }
    }

    public class FloatingProtection
    {
        public FloatingProtection() { }

        public bool? Enabled { get; set; }

        public int? Time { get; set; }
    }

    /// <summary>
    /// No values are assigned, so Normal is 0 and ClickOnTouch is 1.
    /// </summary>
    public enum TouchMode
    {
        Normal,
        ClickOnTouch
    }
    public class TouchModeData
    {
        /// <summary>
        /// Nullable, so an unset mode stays distinct from Normal, which is the enum's default
        /// value.
        /// </summary>
        public TouchMode? CurrentTouchMode { get; set; }

        public int? ClickOnTouchTime { get; set; }

        public int? ClickOnTouchRadius { get; set; }

        public TouchModeData() { }
    }
}
