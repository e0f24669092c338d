/*
 * Shortcut that creates a notification of the "basic-notification" kind and casts it to
 * BasicNotification.
 */
using System.Diagnostics.CodeAnalysis;

namespace Aldatro.Workbench.Framework.Model.Notifications
{
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public static class INotifiationServicesExtensions
    {
        public static BasicNotification CreateBasicNotification(this INotificationServices self, NotificationCategory category, string title, string description)
        {
            // The direct cast throws InvalidCastException if the service returns a different type
            // for this kind.
            return (BasicNotification) self.CreateNotification("basic-notification", category, title, description);
        }
    }
}
