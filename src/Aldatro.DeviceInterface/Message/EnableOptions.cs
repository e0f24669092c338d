namespace Aldatro.DeviceInterface.Message
{
    /// <summary>
    /// What an enable request asks for; the value is the context tag of the request's option.
    /// </summary>
    public enum EnableOptions
    {
        /// <summary>
        /// Only Enable can carry a sample count; Disable and Reset are sent with empty content.
        /// </summary>
        Disable = 0,
        Enable = 1,
        Reset = 2
    }
}
