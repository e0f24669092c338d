/*
 * Codes for system error causes, each given an explicit number from 0 to 18.
 */
namespace Aldatro.Common.ZForce.Communication.ErrorInformation
{
    public enum SystemErrorInformationErrors
    {
        /// <summary>
        /// Unknown sits at -1, outside the 0 to 18 range, so it cannot collide with any listed
        /// cause.
        /// </summary>
        Unknown = -1,
        Cpu = 0,
        InternalWatchdog = 1,
        FlashProgramChecksum = 2,
        Ram = 3,
        Pll = 4,
        StartupTestChecksum2 = 5,
        Lsi = 6,
        Hse = 7,
        HseSwitch = 8,
        ExternalClockSource = 9,
        AbnormalTermination = 10,
        TestFlowCheckpoint1 = 11,
        TestFlowCheckpoint2 = 12,
        NvmLogFull = 13,
        NvmFlashCorrupt = 14,
        StackOverflow = 15,
        HardFault = 16,
        Assertion = 17,
        SyncSwitch = 18
    }
}
