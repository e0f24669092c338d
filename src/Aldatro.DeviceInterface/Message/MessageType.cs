namespace Aldatro.DeviceInterface.Message
{
    /// <summary>
    /// The kind of a message; the value is the tag of the message's ASN.1 private class.
    /// </summary>
    public enum MessageType
    {
        /// <summary>
        /// On receipt only Notification and Response are acted on; a received Request is ignored.
        /// </summary>
        Request = 0,
        Response = 1,
        Notification = 2
    }
}
