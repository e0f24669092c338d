/*
 * Holds diagnostics settings for internal use. Each property is nullable, so a setting can be left
 * unset, and only this library can set values.
 */
namespace Aldatro.DeviceInterface.Message
{
    internal class DiagnosticsSettingsData
    {
        internal DiagnosticsSettingsData()
        {
        }

        public int? FixedStrength { get; internal set; }

        public DiagnosticsForceCalibration? ForceCalibration { get; internal set; }

        public bool? RawSignalFiltering { get; internal set; }

        public int? CalibrationStorageAreaInUse { get; internal set; }

        public bool? SignalMaximum { get; internal set; }
    }
}
