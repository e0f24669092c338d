/*
 * LED driver notification codes. Offline here is 2, while in VisibleLedDriverInformationErrors it
 * is 0.
 */
namespace Aldatro.Common.ZForce.Communication.ErrorNotifications
{
    public enum VisibleLedDriverErrors
    {
        Open = 0,
        Short = 1,
        Offline = 2
    }
}
