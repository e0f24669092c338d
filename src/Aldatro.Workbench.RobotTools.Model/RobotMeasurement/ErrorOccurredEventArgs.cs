namespace Aldatro.Workbench.RobotTools.Model.RobotMeasurement
{
    using System;

    /// <summary>
    /// Provides event data for <see cref="RobotMeasurementContext.ErrorOccurred"/>.
    /// </summary>
    public class ErrorOccurredEventArgs : EventArgs
    {
        public ErrorOccurredEventArgs(string reason)
        {
            // The reason is stored as given; null or empty text is not rejected.
            Reason = reason;
        }

        /// <summary>
        /// Gets or sets the reason.
        /// </summary>
        public string Reason { get; set; }
    }
}
