namespace Aldatro.DeviceInterface.Message
{
    /// <summary>
    /// An operation mode of a device; the value is the context tag of the mode in an operation mode message.
    /// </summary>
    public enum OperationMode
    {
        /// <summary>
        /// Each mode in a message carries its own boolean under this tag.
        /// </summary>
        Detection = 0,
        Signals = 1,
        DetectionHid = 2
    }
}
