/*
 * Holds three popup switches, one per notification severity, each on by default. Clone returns a
 * copy that can be changed without touching the original, since every field is a plain bool.
 */
namespace Aldatro.Workbench.Framework.Model.Notifications
{
    /// <summary>
    /// Which categories of notifications show a popup.
    /// </summary>
    public class NotificationSettings
    {
        public bool IsInfoPopupsEnabled { get; set; } = true;

        public bool IsWarningPopupsEnabled { get; set; } = true;

        public bool IsErrorPopupsEnabled { get; set; } = true;

        internal NotificationSettings Clone()
        {
            return (NotificationSettings)this.MemberwiseClone();
        }
    }
}
