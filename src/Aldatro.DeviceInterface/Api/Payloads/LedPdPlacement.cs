namespace Aldatro.DeviceInterface.Api.Payloads {

    /// <summary>
    /// Where the LEDs and PDs of an axis sit, as the device numbers it; the program names no value.
    /// </summary>
    public enum LedPdPlacement {
    }
}
