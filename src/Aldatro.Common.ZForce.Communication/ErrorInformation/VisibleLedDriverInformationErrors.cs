/*
 * Error information codes for the visible LED driver; Offline, at 0, is the only one.
 */
namespace Aldatro.Common.ZForce.Communication.ErrorInformation
{
    public enum VisibleLedDriverInformationErrors
    {
        Offline = 0
    }
}
