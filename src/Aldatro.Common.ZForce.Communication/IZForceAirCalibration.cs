namespace Aldatro.Common.ZForce.Communication
{
    /// <summary>
    /// Interface used to create a lense calibration.
    /// </summary>
    public interface IZForceAirCalibration
    {
        /// <summary>
        /// Begin the calibration.
        /// </summary>
        /// <param name="version">The version of the lense system.</param>
        /// <param name="productId">The product id of the lense system.</param>
        /// <param name="serial">The serial number of the lense system.</param>
        void Begin(int version, int productId, int serial);

        /// <summary>
        /// Notify offset.
        /// </summary>
        /// <param name="offset">Offset value [0.00 - 100.00].</param>
        /// <param name="rowIndex">The row index of lense row.</param>
        /// <param name="sampleCount">Total number of offset samples in row. For sample the I2C distances between sensor LEDs and sensor PDs.</param>
        void NotifyOffset(double offset, int rowIndex, int sampleCount);

        /// <summary>
        /// End the calibration.
        /// </summary>
        /// <returns>Return 0 for success.</returns>
        byte End();

        /// <summary>
        /// Returns a Calibration.ICalibration for a block of raw calibration bytes.
        /// </summary>
        Calibration.ICalibration Data(byte[] data);

        ZForceAirCalibrationSelectOutput SelectCalibration(byte calibration);
    }
}
