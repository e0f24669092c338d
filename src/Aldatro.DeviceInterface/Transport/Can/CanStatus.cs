namespace Aldatro.DeviceInterface.Transport.Can
{
    /// <summary>
    /// The state of a CAN adapter, as its driver reports it.
    /// </summary>
    public enum CanStatus
    {
        /// <summary>
        /// Values are the driver's codes; keep them when adding members.
        /// </summary>
        CanStatusOk = 0,
        CanStatusDisconnected = -1
    }
}
