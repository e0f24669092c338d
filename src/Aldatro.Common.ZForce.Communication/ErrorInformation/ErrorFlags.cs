/*
 * Holds the Applicable and Qualified bits of one error, either given directly or copied from the
 * device's flag data. The ASIC, system and visible LED driver error records all use it.
 */
namespace Aldatro.Common.ZForce.Communication.ErrorInformation
{
    using Aldatro.DeviceInterface.Message.ErrorInformation;

    public class ErrorFlags
    {
        public bool Applicable { get; set; }

        public bool Qualified { get; set; }

        public ErrorFlags(bool applicable, bool qualified)
        {
            this.Applicable = applicable;
            this.Qualified = qualified;
        }

        public ErrorFlags(ErrorFlagsData zForceErrorFlags)
        {
            this.Applicable = zForceErrorFlags.Applicable;
            this.Qualified = zForceErrorFlags.Qualified;
        }
    }
}
