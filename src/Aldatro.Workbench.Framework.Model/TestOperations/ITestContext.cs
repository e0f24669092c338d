namespace Aldatro.Workbench.Framework.Model.TestOperations
{
    using System;
    using System.Threading.Tasks;

    /// <summary>
    /// Provides a context for test operations.
    /// </summary>
    public interface ITestContext
    {
        /// <summary>
        /// Gets or sets when a running test operation is to stop that is, 
        /// to set its state to <see cref="TestStatus.Failed"/> and/or
        /// <see cref="TestStatus.Stopped"/>. Default value is 0.
        /// Value 0 is interpreted as Max number of errors == infinity.
        /// </summary>
        int MaxNumberOfErrors { get; set; }

        /// <summary>
        /// Gets or sets the number of errors encountered while running.
        /// </summary>
        int NumberOfErrors { get; set; }

        /// <summary>
        /// Gets or sets the current test status. Default value is <see cref="TestStatus.Waiting"/>.
        /// </summary>
        TestStatus Status { get; set; }

        /// <summary>
        /// Gets or sets the Start Time. Default value is DateTime.MinValue.
        /// </summary>
        DateTime StartTime { get; set; }

        /// <summary>
        /// Gets or sets the End Time. Default value is DateTime.MinValue.
        /// </summary>
        DateTime EndTime { get; set; }

        /// <summary>
        /// Occurs when the status has changed.
        /// </summary>
        event EventHandler StatusChanged;

        /// <summary>
        /// Occurs when a message is logged.
        /// </summary>
        event EventHandler<string> LogMessage;

        /// <summary>
        /// Handling of pausing without interfering with timing of ongoing operation performed
        /// beyond what cannot be anticipated due to scheduling caused by pausing.
        /// </summary>
        Task WaitUntilReady();

        /// <summary>
        /// Write a log message.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        void WriteLogMessage(string message);
    }
}
