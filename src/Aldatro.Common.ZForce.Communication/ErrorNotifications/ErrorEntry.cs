/*
 * Converts one device error entry into the model. An entry can carry a system test result, an ASIC
 * entry and a visible LED driver entry. Each part that is present is converted by its own class,
 * and absent parts stay null.
 */
namespace Aldatro.Common.ZForce.Communication.ErrorNotifications
{
    using Aldatro.Common.ZForce.Communication.ErrorInformation;
    using Aldatro.DeviceInterface.Message.ErrorNotifications;

    public class ErrorEntry
    {
        public SystemErrorInformation SystemTest { get; set; }

        public AsicErrorEntry Asic { get; set; }

        public VisibleLedDriverErrorEntry VisibleLedDriver { get; set; }

        public ErrorEntry()
        {
        }

        public ErrorEntry(ErrorEntryData zForceErrorEntry)
        {
            // The three checks are independent, so any combination of parts, including none, can
            // be set.
            if (zForceErrorEntry.SystemTest != null)
            {
                this.SystemTest = new SystemErrorInformation(zForceErrorEntry.SystemTest);
            }

            if (zForceErrorEntry.Asic != null)
            {
                this.Asic = new AsicErrorEntry(zForceErrorEntry.Asic);
            }

            if (zForceErrorEntry.VisibleLedDriver != null)
            {
                this.VisibleLedDriver = new VisibleLedDriverErrorEntry(zForceErrorEntry.VisibleLedDriver);
            }
        }
    }
}
