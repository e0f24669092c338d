/*
 * Defines the error and status values that diagnostics can report, and each member's Description
 * attribute gives its display text. ErrorGroups names the categories, and each category has its
 * own enum. The Flags enums use one bit per condition, so a single uint value can report several
 * conditions at once.
 */
using System.ComponentModel;

namespace Aldatro.Workbench.Diagnostics.Model
{
    public enum ErrorGroups
    {
        [Description("Startup")]
        StartupErrors = 0,
        [Description("Init")]
        InitErrors = 1,
        [Description("Runtime")]
        RuntimeErrors = 2,
        [Description("Status")]
        StatusCodes = 170
    }
    /// <summary>
    /// Bits 0 and 5 have no member, so a value with those bits set has no named flag for them.
    /// </summary>
    [System.Flags]
    public enum StartupErrors : uint
    {
        [Description("CPU")]
        CPU = (1u << 1), // CPU not in clocked state
        [Description("Internal Watchdog")]
        WDG = (1u << 2),
        [Description("Flash Checksum")]
        CRC = (1u << 3), // NVM bad checksum
        [Description("RAM")]
        RAM = (1u << 4), // Could not write to the RAM
        [Description("Phase Locked Loop")]
        PLL = (1u << 6), // PLL failure
        [Description("CRC2")]
        CRC2 = (1u << 7), // Second CRC failure
        [Description("Low Speed Internal Clock")]
        LSI = (1u << 8), // LSI clock fault
        [Description("High Speed External Clock")]
        HSE = (1u << 9), // HSE clock fault
        [Description("High Speed External Clock Switch")]
        HSESWITCH = (1u << 10), // HSE clock was not switched on
        [Description("External Clock Source")]
        EXTCLKSRC = (1u << 11), // External clock source not ready
        [Description("Abnormal Termination of Clock Test")]
        ABNORMALTERMINATION = (1u << 12), // timer running (test not completed)
        [Description("Test Flow Checkpoint 1")]
        CHK1 = (1u << 13), // Bad startup code execution flow (1)
        [Description("Test Flow Checkpoint 2")]
        CHK2 = (1u << 14), // Bad startup code execution flow (2)
    }
    /// <summary>
    /// ASICS uses bit 0 and the log and temperature flags use bits 7 to 9; bits 1 to 6 have no
    /// member.
    /// </summary>
    [System.Flags]
    public enum InitErrors : uint
    {
        [Description("Asics")]
        ASICS = (1u << 0), // Less than two asics detected
        [Description("Error Log Full")]
        NVMLOGFULL = (1u << 7),
        [Description("Error Log Flash Corrupt")]
        NVMFLASHCORRUPT = (1u << 8),
        [Description("Timeout reading Temperature")]
        TEMPTIMEOUT = (1u << 9),
    }
    /// <summary>
    /// Members are built from int shifts, and all of them fit in the low bits of the uint backing
    /// type.
    /// </summary>
    [System.Flags]
    public enum RuntimeErrors : uint
    {
        [Description("Visible Leds Short")]
        VISIBLELEDSSHORT = (1 << 1),
        [Description("IR Leds Short")]
        IRLEDSSHORT = (1 << 3),
        [Description("IR Leds Open")]
        IRLEDSOPEN = (1 << 4),
        [Description("IR PDs Short")]
        IRPDSSHORT = (1 << 5),
        [Description("IR PDs Open")]
        IRPDSOPEN = (1 << 6),
        [Description("Stack Overflow")]
        STACKOVERFLOW = (1 << 7),
        [Description("ASIC Overtemp")]
        ASICOVERTEMP = (1 << 8)
    }
    /// <summary>
    /// Not marked Flags: each value is a distinct code that is compared whole rather than bit by
    /// bit.
    /// </summary>
    public enum StatusCodes : uint
    {
        [Description("Log Reset")]
        LOGRESET = 0x77,
        [Description("Threshold Reset")]
        THRESHOLDRESET = 0x88,
        [Description("Reset Cause")]
        RESETCAUSE = 0x99,
    }
    /// <summary>
    /// The reset causes sit in bits 25 to 31 and Debugger in the low two bits; the uint backing
    /// type lets LowPower use bit 31 as a positive value.
    /// </summary>
    [System.Flags]
    public enum ResetDescriptions : uint
    {
        [Description("Debugger")]
        Debugger = 0x3,
        [Description("Brown Out")]
        BrownOut = (1u << 25),
        [Description("Pin")]
        Pin = (1u << 26),
        [Description("Power On")]
        PowerOn = (1u << 27),
        [Description("Software")]
        Software = (1u << 28),
        [Description("Normal WD")]
        NormalWD = (1u << 29),
        [Description("Windowed WD")]
        WindowedWD = (1u << 30),
        [Description("Low Power")]
        LowPower = (1u << 31)
    }
}
