namespace Aldatro.DeviceInterface.Message
{
    /// <summary>
    /// The fields of a touch in a touch notification; the value is the field's bit in the touch format.
    /// </summary>
    public enum TouchBitKey
    {
        /// <summary>
        /// The order fixes each field's bit: Id is bit 0 and Pressure bit 22. The touch format bit
        /// array holds exactly these 23 bits.
        /// </summary>
        Id,
        Event,
        LocXByte1,
        LocXByte2,
        LocXByte3,
        LocYByte1,
        LocYByte2,
        LocYByte3,
        LocZByte1,
        LocZByte2,
        LocZByte3,
        SizeXByte1,
        SizeXByte2,
        SizeXByte3,
        SizeYByte1,
        SizeYByte2,
        SizeYByte3,
        SizeZByte1,
        SizeZByte2,
        SizeZByte3,
        Orientation,
        Confidence,
        Pressure
    }
}
