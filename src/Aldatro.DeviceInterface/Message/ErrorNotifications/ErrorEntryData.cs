/*
 * Holds one error entry as a system test, an ASIC or a visible LED driver record. Each property is
 * nullable, and the system test form reuses the error information type.
 */
namespace Aldatro.DeviceInterface.Message.ErrorNotifications
{
    using Aldatro.DeviceInterface.Message.ErrorInformation;

    public class ErrorEntryData
    {
        internal ErrorEntryData()
        {
        }

        public SystemErrorInformationData SystemTest { get; internal set; }

        public AsicErrorEntryData Asic { get; internal set; }

        public VisibleLedDriverErrorEntryData VisibleLedDriver { get; internal set; }
    }
}
