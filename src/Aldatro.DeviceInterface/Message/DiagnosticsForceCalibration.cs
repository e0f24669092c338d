namespace Aldatro.DeviceInterface.Message
{
    /// <summary>
    /// The forced calibration of the diagnostics settings, as the device numbers it; the program names no value.
    /// </summary>
    public enum DiagnosticsForceCalibration
    {
    }
}
