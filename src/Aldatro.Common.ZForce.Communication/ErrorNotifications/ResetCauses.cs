/*
 * Causes that a reset notification can carry, numbered 0 to 3.
 */
namespace Aldatro.Common.ZForce.Communication.ErrorNotifications
{
    public enum ResetCauses
    {
        Hard = 0,
        Soft = 1,
        InternalWatchdog = 2,
        BrownOut = 3
    }
}
