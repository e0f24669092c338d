/*
 * Wraps the single error entry carried by an error notification.
 */
namespace Aldatro.DeviceInterface.Message.ErrorNotifications
{
    public class ErrorNotificationData
    {
        internal ErrorNotificationData()
        {
        }

        public ErrorEntryData ErrorEntry { get; internal set; }
    }
}
