/*
 * Wraps the error entry of a device error notification, converting it through ErrorEntry when
 * present and leaving it null otherwise.
 */
namespace Aldatro.Common.ZForce.Communication.ErrorNotifications
{
    using Aldatro.DeviceInterface.Message.ErrorNotifications;

    public class ErrorNotification
    {
        public ErrorEntry ErrorEntry { get; set; }

        public ErrorNotification(ErrorNotificationData zForceErrorNotification)
        {
            if (zForceErrorNotification.ErrorEntry != null)
            {
                this.ErrorEntry = new ErrorEntry(zForceErrorNotification.ErrorEntry);
            }
        }
    }
}
