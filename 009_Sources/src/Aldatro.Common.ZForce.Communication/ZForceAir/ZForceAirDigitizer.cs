namespace Aldatro.Common.ZForce.Communication
{
    /// <summary>
    /// Interface used to notify host application about device communication errors.
    /// </summary>
    public interface IDeviceCommErrorNotifier
    {
        /// <summary>
        /// Notify the host application about a device communication error.
        /// </summary>
        void ReportDeviceCommunicationError();
    }
}
