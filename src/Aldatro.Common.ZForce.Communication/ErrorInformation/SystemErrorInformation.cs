/*
 * Converts a device system test result into the model form. The identifier is translated through a
 * switch and the flags are copied into a new ErrorFlags. The other constructor builds an entry
 * directly from a given identifier and flags.
 */
namespace Aldatro.Common.ZForce.Communication.ErrorInformation
{
    using Aldatro.DeviceInterface.Message.ErrorInformation;
    using SystemErrorInformationError = SystemErrorInformationErrors;

    public class SystemErrorInformation
    {
        public SystemErrorInformationErrors Identifier { get; set; }

        public ErrorFlags ErrorFlags { get; set; }

        /// <summary>
        /// Stores the given identifier and flags as they are, with no mapping.
        /// </summary>
        public SystemErrorInformation(SystemErrorInformationErrors identifier, ErrorFlags errorFlags)
        {
            this.Identifier = identifier;
            this.ErrorFlags = errorFlags;
        }

        public SystemErrorInformation(SystemErrorInformationData systemErrorInformation)
        {
            // Nineteen named identifiers each map to the member of the same name, for example Cpu
            // to Cpu and SyncSwitch to SyncSwitch.
            switch (systemErrorInformation.Identifier)
            {
                case SystemErrorInformationError.Cpu:
                    this.Identifier = SystemErrorInformationErrors.Cpu;
                    break;

                case SystemErrorInformationError.InternalWatchdog:
                    this.Identifier = SystemErrorInformationErrors.InternalWatchdog;
                    break;

                case SystemErrorInformationError.FlashProgramChecksum:
                    this.Identifier = SystemErrorInformationErrors.FlashProgramChecksum;
                    break;

                case SystemErrorInformationError.Ram:
                    this.Identifier = SystemErrorInformationErrors.Ram;
                    break;

                case SystemErrorInformationError.Pll:
                    this.Identifier = SystemErrorInformationErrors.Pll;
                    break;

                case SystemErrorInformationError.StartupTestChecksum2:
                    this.Identifier = SystemErrorInformationErrors.StartupTestChecksum2;
                    break;

                case SystemErrorInformationError.Lsi:
                    this.Identifier = SystemErrorInformationErrors.Lsi;
                    break;

                case SystemErrorInformationError.Hse:
                    this.Identifier = SystemErrorInformationErrors.Hse;
                    break;

                case SystemErrorInformationError.HseSwitch:
                    this.Identifier = SystemErrorInformationErrors.HseSwitch;
                    break;

                case SystemErrorInformationError.ExternalClockSource:
                    this.Identifier = SystemErrorInformationErrors.ExternalClockSource;
                    break;

                case SystemErrorInformationError.AbnormalTermination:
                    this.Identifier = SystemErrorInformationErrors.AbnormalTermination;
                    break;

                case SystemErrorInformationError.TestFlowCheckpoint1:
                    this.Identifier = SystemErrorInformationErrors.TestFlowCheckpoint1;
                    break;

                case SystemErrorInformationError.TestFlowCheckpoint2:
                    this.Identifier = SystemErrorInformationErrors.TestFlowCheckpoint2;
                    break;

                case SystemErrorInformationError.NvmLogFull:
                    this.Identifier = SystemErrorInformationErrors.NvmLogFull;
                    break;

                case SystemErrorInformationError.NvmFlashCorrupt:
                    this.Identifier = SystemErrorInformationErrors.NvmFlashCorrupt;
                    break;

                case SystemErrorInformationError.StackOverflow:
                    this.Identifier = SystemErrorInformationErrors.StackOverflow;
                    break;

                case SystemErrorInformationError.HardFault:
                    this.Identifier = SystemErrorInformationErrors.HardFault;
                    break;

                case SystemErrorInformationError.Assertion:
                    this.Identifier = SystemErrorInformationErrors.Assertion;
                    break;
                case SystemErrorInformationError.SyncSwitch:
                    this.Identifier = SystemErrorInformationErrors.SyncSwitch;
                    break;
                // Any value without a case, such as a number outside the listed names, becomes
                // Unknown instead of being kept.
                default:
                    this.Identifier = SystemErrorInformationErrors.Unknown;
                    break;
            }

            // Flags are copied whatever the identifier, so an Unknown entry still carries the
            // source's Applicable and Qualified values.
            this.ErrorFlags = new ErrorFlags(systemErrorInformation.ErrorFlags);
        }
    }
}
