namespace Aldatro.DeviceInterface.Message
{
    /// <summary>
    /// The detection mode of a device configuration; the values are those of the message generator's detection mode.
    /// </summary>
    public enum DetectionMode
    {
        Default = 0,
        Finger = 1,
        Stylus = 2,
        /// <summary>
        /// Sent as the plain integer of the value, so these numbers must match the device's.
        /// </summary>
        MergeTouches = 32,
        InsensitiveFTIR = 64,
        Sweep = 128
    }
}
