/*
 * Codes for ASIC faults read as error information, from 0 to 7. AsicErrors numbers each of the
 * same faults two higher.
 */
namespace Aldatro.Common.ZForce.Communication.ErrorInformation
{
    public enum AsicInformationErrors
    {
        Offline = 0,
        Timeout = 1,
        OverTemperatureExternalSensor = 2,
        PorFault = 3,
        AnalogOrVbgFault = 4,
        MemoryOverflow = 5,
        InternalThermalShutdown = 6,
        ProxResultOverflow = 7
    }
}
