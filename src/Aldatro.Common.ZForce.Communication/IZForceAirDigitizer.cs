namespace Aldatro.Common.ZForce.Communication
{
    /// <summary>
    /// Interface used to create IZForceAirCalibration.
    /// </summary>
    public interface IZForceAirDigitizer
    {
        /// <summary>
        /// Create a lense calibration.
        /// </summary>
        /// <param name="serial">The lense serial nr.</param>
        /// <param name="salt">UTC time from 1970 must be inserted at position 1553</param>
        /// <returns>The calibration interface.</returns>
        IZForceAirCalibration CreateCalibration(uint serial=0, uint salt=0);
    }
}
