/*
 * Error notification codes for an ASIC. Open and Short take 0 and 1, which moves every other fault
 * two above its value in AsicInformationErrors.
 */
namespace Aldatro.Common.ZForce.Communication.ErrorNotifications
{
    public enum AsicErrors
    {
        Open = 0,
        Short = 1,
        Offline = 2,
        Timeout = 3,
        OverTemperatureExternalSensor = 4,
        PorFault = 5,
        AnalogOrVbgFault = 6,
        MemoryOverflow = 7,
        InternalThermalShutdown = 8,
        ProxResultOverflow = 9
    }
}
