namespace Aldatro.Common.ZForce.Communication
{
    /// <summary>
    /// What IZForceAirCalibration.SelectCalibration gives back; no caller reads it yet.
    /// </summary>
    public class ZForceAirCalibrationSelectOutput
    {
    }
}
