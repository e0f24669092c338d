/*
 * The test runs on the item's virtual source channel. StartTest clears every axis and sets
 * Running, and HandleData, registered as the channel callback in OnReady, passes each frame to the
 * axes that still lack samples. Once every axis has enough, CompleteTest validates them, rechecks
 * signals against reference values when any are set, records a Pass or Fail result and updates
 * Status. SetLimitsFromResults turns selected results into reference values and limits; results
 * can also be exported to CSV or deleted. Axis settings, the threshold and the results are saved
 * and loaded through CustomDataContract.
 */
namespace Aldatro.Workbench.ProductionTools.Model
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;

    using Aldatro.Common.Logging;
    using Aldatro.Common.Model;
    using Aldatro.Common.ZForce.Communication;
    using Aldatro.Workbench.Framework.Model;
    using Aldatro.Workbench.Framework.Model.GadgetModel;

    /// <summary>
    ///   The light guide validation test: the samples of the item's virtual channel are averaged per signal of each axis until
    ///   every axis has its required sample count, then each signal is checked against its limits and, once limits have been set
    ///   from results (reference comparison), against the median of its axis. Axes and results are kept in the item's data file.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class LightGuideValidationTestProjectItem : VirtualChannelComponentProjectItemBase<IProjectItem, LightGuideValidationTestProjectItem.MetadataContractContent, object, LightGuideValidationTestProjectItem.CustomDataContract>, ILoggable
    {
        public const string ProjectItemTypeId = "lg-test-item";
        public const string CurrentVersion = "1.0";

        /// <summary>
        /// StartTest, AbortTest and HandleData all take this lock, so a frame cannot be handled
        /// between the samples being cleared and the status changing, nor while a result is being
        /// recorded.
        /// </summary>
        private readonly object testLock = new object();
        private readonly List<Axis> axes = new List<Axis>();
        private readonly List<LightGuideValidationTestResult> testResults = new List<LightGuideValidationTestResult>();
        private double deviationThreshold;
        private bool operatorModeEnabled;
        private string serialNumber;

        public event EventHandler<LightGuideValidationTestAxisAddedEventArgs> AxisAdded;

        public event EventHandler<LightGuideValidationTestAxisRemovedEventArgs> AxisRemoved;

        public event EventHandler<LightGuideValidationTestCompletedEventArgs> TestCompleted;

        public event EventHandler<LightGuideValidationTestRemovedEventArgs> TestResultRemoved;

        public event EventHandler TestResultsSelectionChanged;

        public event EventHandler StatusChanged;

        public event EventHandler DeviationThresholdChanged;

        public event EventHandler ReferenceComparisonEnabledChanged;

        public event EventHandler OperatorModeEnabledChanged;

        public override CustomDataStreamType CustomDataStreamType => CustomDataStreamType.File;

        public IList<Axis> Axes => this.axes;

        public IEnumerable<LightGuideValidationTestResult> TestResults => this.testResults;

        /// <summary>
        /// Only SetStatus changes this, so StatusChanged follows every change.
        /// </summary>
        public ProductionTestStatus Status { get; private set; }

        /// <summary>
        ///   Gets whether signals are compared with their reference values, which setting the limits from results gives them.
        /// </summary>
        public bool ReferenceComparisonEnabled => this.axes.SelectMany(a => a.Signals).Any(s => s.ReferenceValue != null);

        /// <summary>
        ///   Gets or sets the least ratio to reference, in percent of its axis's median ratio, that a signal must reach.
        /// </summary>
        public double DeviationThreshold
        {
            get
            {
                return this.deviationThreshold;
            }
            set
            {
                // Raised on every set, even when the value is unchanged.
                this.deviationThreshold = value;
                this.DeviationThresholdChanged.Raise(this);
            }
        }

        /// <summary>
        ///   Gets or sets whether the operator only runs tests: the axes and results are folded away.
        /// </summary>
        public bool OperatorModeEnabled
        {
            get
            {
                return this.operatorModeEnabled;
            }
            set
            {
                this.operatorModeEnabled = value;
                this.OperatorModeEnabledChanged.Raise(this);
            }
        }

        /// <summary>
        /// The axis takes the given parent rather than this item; Axis.Delete removes the axis from
        /// that parent. Every call shown here passes this.
        /// </summary>
        public Axis CreateAxis(LightGuideValidationTestProjectItem parentProjectItem, AxisSettings settings)
        {
            var axis = new Axis(parentProjectItem, settings);
            this.axes.Add(axis);
            this.AxisAdded.Raise(this, new LightGuideValidationTestAxisAddedEventArgs(axis));
            return axis;
        }

        public void RemoveAxis(Axis axis)
        {
            // Remove returns false for an axis not in the list, so a second Delete raises no
            // event.
            if (this.axes.Remove(axis))
            {
                this.AxisRemoved.Raise(this, new LightGuideValidationTestAxisRemovedEventArgs(axis));
            }
        }

        /// <summary>
        ///   Starts a test of the unit with the given serial number: the axes' samples start anew.
        /// </summary>
        public void StartTest(string unitSerialNumber)
        {
            // Calling this while a test is running restarts it without recording an aborted
            // result.
            lock (this.testLock)
            {
                this.serialNumber = unitSerialNumber;
                foreach (var axis in this.axes)
                {
                    axis.ClearSamples();
                }

                this.SetStatus(ProductionTestStatus.Running);
            }

            // Runs outside the lock and is async void, so it returns at once; frames are handled
            // as soon as the status is Running.
            this.EnableSourceChannel();
        }

        public void AbortTest()
        {
            lock (this.testLock)
            {
                // After a test has passed or failed, Status is no longer Running, so aborting
                // records nothing.
                if (this.Status != ProductionTestStatus.Running)
                {
                    return;
                }

                // An aborted result sets no AxisResults; SetLimitsFromResults leaves such results
                // out.
                this.AddTestResult(new LightGuideValidationTestResult { SerialNumber = this.serialNumber, Timestamp = DateTime.Now, Status = LightGuideValidationTestResultStatus.Aborted });
                this.SetStatus(ProductionTestStatus.Waiting);
            }
        }

        /// <summary>
        ///   Takes a frame of the item's channel: axis signals, each axis's samples indexed by signal index.
        /// </summary>
        public void HandleData(IChannelData data)
        {
            lock (this.testLock)
            {
                // Frames of any other type are ignored, as are frames that come after completion,
                // because the status is no longer Running.
                if (this.Status != ProductionTestStatus.Running || !(data is IAxesSignalsData<ushort> signals))
                {
                    return;
                }

                // Axes that already have enough samples are skipped, so their values stop
                // changing. An axis whose index is past the frame's axes gets no count from this
                // frame.
                foreach (var axis in this.axes.Where(a => !a.HasRequiredSamples && a.Index < signals.Axes.Length))
                {
                    axis.HandleSamples(signals.Axes[axis.Index].Samples);
                }

                // All is true on an empty list; without Any, a test with no axes would complete on
                // its first frame.
                if (this.axes.Any() && this.axes.All(a => a.HasRequiredSamples))
                {
                    this.CompleteTest();
                }
            }
        }

        public IEnumerable<LightGuideValidationTestResult> GetSelectedTestResults()
        {
            return this.testResults.Where(r => r.IsSelected).ToList();
        }

        /// <summary>
        ///   Sets each signal's reference value to its average over the selected results, and its limits to that average
        ///   times the factors (0.9 and 1.1 for 90 % and 110 %).
        /// </summary>
        /// <exception cref="InvalidOperationException">A selected result does not have the signals of the current axes.</exception>
        public void SetLimitsFromResults(double lowerLimitFactor, double upperLimitFactor)
        {
            // Aborted results have no values, so they are left out before averaging.
            var results = this.GetSelectedTestResults().Where(r => r.Status != LightGuideValidationTestResultStatus.Aborted).ToList();
            if (!results.Any())
            {
                throw new InvalidOperationException("No completed result is selected.");
            }

            foreach (var axis in this.axes)
            {
                var signals = axis.Signals.ToList();
                // Each result's axis is matched by Index, not by position, so results stay usable
                // after axes are reordered.
                var axisResults = results.Select(r => r.AxisResults.FirstOrDefault(a => a.Index == axis.Index)).ToList();
                // The same first index and count are required so that Values[i] is the value of
                // signals[i]. Axes handled before a throwing axis keep their new values.
                if (axisResults.Any(a => a == null || a.FirstSignalIndex != axis.Settings.MinSignalIndex || a.Values.Length != signals.Count))
                {
                    throw new InvalidOperationException($"The results do not have the signals of axis {axis.Index}.");
                }

                for (var i = 0; i < signals.Count; i++)
                {
                    // For example, values 1010 and 1020 average to 1015; with factors 0.9 and 1.1
                    // the lower limit is floor(913.5) = 913 and the upper limit is ceiling(1116.5)
                    // = 1117.
                    var average = axisResults.Average(a => a.Values[i]);
                    signals[i].ReferenceValue = average;
                    signals[i].LowerLimit = (int)Math.Floor(average * lowerLimitFactor);
                    signals[i].UpperLimit = (int)Math.Ceiling(average * upperLimitFactor);
                }
            }

            // Raised once after all axes are done, whether or not any reference value changed.
            this.ReferenceComparisonEnabledChanged.Raise(this);
        }

        public void DeleteTestResult(LightGuideValidationTestResult testResult)
        {
            // Events are raised only when the result was actually in the list.
            if (this.testResults.Remove(testResult))
            {
                this.TestResultRemoved.Raise(this, new LightGuideValidationTestRemovedEventArgs(testResult));
                this.TestResultsSelectionChanged.Raise(this);
            }
        }

        public void DeleteAllTestResults()
        {
            // Iterates over a copy because DeleteTestResult removes from testResults.
            foreach (var testResult in this.testResults.ToList())
            {
                this.DeleteTestResult(testResult);
            }
        }

        /// <summary>
        ///   Writes the results to a CSV file in the project's export folder: one line each, with every axis's signal values.
        /// </summary>
        /// <returns>The file, or null when there are no results.</returns>
        public Task<string> ExportTestResultsAsCsv(IEnumerable<LightGuideValidationTestResult> results)
        {
            // The input is enumerated once, both to check for emptiness and to write it.
            var exported = results.ToList();
            if (!exported.Any())
            {
                return Task.FromResult<string>(null);
            }

            // The folder is resolved on the calling thread, before the work moves to the thread
            // pool.
            var folder = System.IO.Path.Combine(this.Project.FileInfo.DirectoryName, "Exports", this.Name);
            return Task.Run(() =>
            {
                // The columns are the sorted union of (axis, signal) pairs across all exported
                // results. For example, one result with axis 0 signals 2–4 and another with
                // signals 3–5 give the columns A0 S2 to A0 S5.
                var columns = exported.SelectMany(r => r.AxisResults)
                    .SelectMany(a => a.Values.Select((v, i) => (Axis: a.Index, Signal: a.FirstSignalIndex + i)))
                    .Distinct().OrderBy(c => c.Axis).ThenBy(c => c.Signal).ToList();
                var lines = new List<string> { "Serial Number;Timestamp;Result;" + string.Join(";", columns.Select(c => $"A{c.Axis} S{c.Signal}")) };
                // Fields are separated by ';' and the timestamp uses the invariant culture. A
                // result without a value for a column gets an empty cell.
                lines.AddRange(exported.Select(r => string.Join(";", new[] { r.SerialNumber, r.Timestamp.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture), StatusText(r.Status) }
                    .Concat(columns.Select(c => r.AxisResults.FirstOrDefault(a => a.Index == c.Axis) is AxisResult a && c.Signal >= a.FirstSignalIndex && c.Signal - a.FirstSignalIndex < a.Values.Length ? a.Values[c.Signal - a.FirstSignalIndex].ToString(CultureInfo.InvariantCulture) : "")))));

                var file = System.IO.Path.Combine(folder, $"LightGuideValidation_{DateTime.Now:yyyyMMdd_HHmmss}.csv");
                // Does nothing when the folder already exists.
                Directory.CreateDirectory(folder);
                File.WriteAllLines(file, lines);
                return file;
            });
        }

        internal void NotifyTestResultsSelectionChanged()
        {
            this.TestResultsSelectionChanged.Raise(this);
        }

        protected override void OnReady()
        {
            base.OnReady();
            // HandleData becomes the frame handler for the virtual channel once the item is ready.
            this.VirtualChannelComponent.SetCallbacks(this.HandleData, null);
        }

        protected override MetadataContractContent GetTypedMetadataContractContent()
        {
            return new MetadataContractContent
                   {
                       VirtualSourceDeviceId = this.VirtualChannelComponent.VirtualSourceDeviceId,
                       VirtualSourceChannelId = this.VirtualChannelComponent.VirtualSourceChannelId,
                   };
        }

        protected override void InitializeFromTypedContractContent(MetadataContractContent content)
        {
            this.SetupVirtualSources(content.VirtualSourceDeviceId, content.VirtualSourceChannelId);
        }

        protected override CustomDataContract GetCustomDataContract()
        {
            // Only axis settings, the threshold and the results are stored; Signal objects are
            // rebuilt from the settings on load.
            return new CustomDataContract
                   {
                       DeviationThreshold = this.deviationThreshold,
                       Axes = this.axes.Select(a => a.Settings).ToList(),
                       TestResults = this.testResults.ToList(),
                   };
        }

        protected override void InitializeFromCustomDataContract(CustomDataContract contract)
        {
            // The field is set directly, so no DeviationThresholdChanged is raised while loading;
            // OperatorModeEnabled is not stored.
            this.deviationThreshold = contract.DeviationThreshold;
            foreach (var settings in contract.Axes)
            {
                // Each loaded axis raises AxisAdded as it is created.
                this.CreateAxis(this, settings);
            }

            foreach (var testResult in contract.TestResults)
            {
                // Loaded results are added directly rather than through AddTestResult, so
                // TestCompleted is not raised for them.
                testResult.ParentProjectItem = this;
                this.testResults.Add(testResult);
            }
        }

        private static string StatusText(LightGuideValidationTestResultStatus status)
        {
            // Any status other than Pass or Fail is written as ABORTED.
            return status == LightGuideValidationTestResultStatus.Pass ? "PASS" : status == LightGuideValidationTestResultStatus.Fail ? "FAIL" : "ABORTED";
        }

        private void CompleteTest()
        {
            // Validate checks each signal against its limits, so at this point each axis result's
            // IsValid reflects the limits only.
            var axisResults = this.axes.Select(a => a.Validate()).ToArray();

            // The reference comparison can change a signal's IsValid, so each axis result's
            // IsValid is recomputed from its signals afterwards.
            if (this.ReferenceComparisonEnabled)
            {
                foreach (var axis in this.axes)
                {
                    this.CompareWithReference(axis);
                }

                foreach (var axisResult in axisResults)
                {
                    axisResult.IsValid = this.axes.First(a => a.Index == axisResult.Index).Signals.All(s => s.IsValid);
                }
            }

            // The list is never empty here, because HandleData calls this only when there is at
            // least one axis.
            var passed = axisResults.All(a => a.IsValid);
            this.AddTestResult(new LightGuideValidationTestResult
                               {
                                   SerialNumber = this.serialNumber,
                                   Timestamp = DateTime.Now,
                                   Status = passed ? LightGuideValidationTestResultStatus.Pass : LightGuideValidationTestResultStatus.Fail,
                                   AxisResults = axisResults,
                               });
            // The result is added, and TestCompleted raised, before the status changes, so
            // handlers of TestCompleted still see Running.
            this.SetStatus(passed ? ProductionTestStatus.Passed : ProductionTestStatus.Failed);
        }

        // a signal whose ratio to its reference falls below the deviation threshold (percent of the axis's median ratio) is not valid
        private void CompareWithReference(Axis axis)
        {
            // A null reference value fails the > 0 test, so signals without a reference keep the
            // validity that Validate gave them.
            var signals = axis.Signals.Where(s => s.ReferenceValue > 0).ToList();
            if (!signals.Any())
            {
                return;
            }

            // For example, actual values 900, 1000 and 1100 against references of 1000 give ratios
            // 0.9, 1.0 and 1.1, with a median of 1.0.
            var median = signals.Select(s => s.ActualValue / s.ReferenceValue.Value).Median();
            foreach (var signal in signals)
            {
                // Continuing that example, AverageRatio becomes 90, 100 and 110, and with a
                // threshold of 95 the first signal fails. A median of 0 or less sets every ratio
                // to 0 instead of dividing by it.
                signal.AverageRatio = median > 0 ? 100 * signal.ActualValue / signal.ReferenceValue.Value / median : 0;
                signal.AverageOk = signal.AverageRatio >= this.deviationThreshold;
                // A signal must pass both its limit check and the ratio check to be valid.
                signal.IsValid = signal.LimitsOk && signal.AverageOk;
            }
        }

        // a signals channel that is not streaming yet is switched on in its digitizer
        private async void EnableSourceChannel()
        {
            var channel = this.VirtualChannelComponent.GetVirtualSourceChannel();
            // Nothing is done when the channel is missing, has no data type or is already active,
            // or when the source device gives no digitizer of this type.
            if (channel?.DataType == null || channel.IsActive || !((this.VirtualChannelComponent.GetVirtualSourceDevice() as IVirtualZForceDevice)?.GetZForceDigitizer() is ZForceDigitizer digitizer))
            {
                return;
            }

            try
            {
                // Streaming is turned on only after the mode has been applied. Because this method
                // is async void, failures cannot reach StartTest and are logged here instead.
                await digitizer.ApplyModes(new[] { channel.DataType.Value });
                digitizer.IsDataStreamEnabled = true;
            }
            catch (Exception e)
            {
                this.LogError(e, "Failed to switch on the channel of the light guide validation test");
            }
        }

        private void AddTestResult(LightGuideValidationTestResult testResult)
        {
            // The parent is set before TestCompleted is raised, so handlers receive a result
            // already linked to this item.
            testResult.ParentProjectItem = this;
            this.testResults.Add(testResult);
            this.TestCompleted.Raise(this, new LightGuideValidationTestCompletedEventArgs(testResult));
        }

        private void SetStatus(ProductionTestStatus status)
        {
            this.Status = status;
            // Raised on every call, even when the status is unchanged.
            this.StatusChanged.Raise(this);
        }

        public class MetadataContractContent
        {
            public string VirtualSourceDeviceId { get; set; }

            public string VirtualSourceChannelId { get; set; }
        }

        public class CustomDataContract
        {
            public double DeviationThreshold { get; set; }

            public List<AxisSettings> Axes { get; set; } = new List<AxisSettings>();

            public List<LightGuideValidationTestResult> TestResults { get; set; } = new List<LightGuideValidationTestResult>();
        }

        [Export(typeof(IProjectItemFactory))]
        public class Factory : ProjectItemFactoryBase<LightGuideValidationTestProjectItem>
        {
            /// <summary>
            /// Registers the item under its type id and current version.
            /// </summary>
            public Factory()
                : base(LightGuideValidationTestProjectItem.ProjectItemTypeId, LightGuideValidationTestProjectItem.CurrentVersion)
            {
            }
        }
    }
}
