/*
 * Runs one robot measurement session against a zForce digitizer reached through the virtual
 * channels. StartMeasurement creates a timestamped output folder and its file handler. SampleAsync
 * then collects channel data per robot position, and EndMeasurement writes the totals and closes
 * the files. All channel data enters through OnData, which forwards it to the handler SampleAsync
 * has put in onDataAction, so data arriving outside a sampling window is dropped.
 */
namespace Aldatro.Workbench.RobotTools.Model.RobotMeasurement
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Media.Media3D;
    using Aldatro.Common.Logging;
    using Aldatro.Common.Model;
    using Aldatro.Common.Model.Channels;
    using Aldatro.Common.ZForce.Communication;
    using Aldatro.DeviceInterface.Message;
    using Aldatro.Domain.Robot.Model;
    using Aldatro.Workbench.Framework.Model.Components;
    using Aldatro.Workbench.Framework.Model.GadgetModel;
    using Aldatro.Workbench.Framework.Model.TestOperations.Robot;

    public class RobotMeasurementContext : RobotContextBase, ILoggable
    {
        /// <summary>
        /// Path used to save Save Data
        /// </summary>
        private readonly string projectExportPath;

        private RobotMeasurementDataFileHandler dataFileHandler;

        /// <summary>
        /// Handler for the sample in progress; it is null between samples, and OnData then discards
        /// incoming data.
        /// </summary>
        private Action<IChannelData> onDataAction;

        private readonly VirtualChannelsComponent virtualChannelsComponent;

        private int numberOfSamples;

        public event EventHandler<ErrorOccurredEventArgs> ErrorOccurred;

        public RobotMeasurementContext(IRobot robot, VirtualChannelsComponent virtualChannelsComponent, string projectExportPath, int maxNumberOfErrors)
            : base(robot)
        {
            this.virtualChannelsComponent = virtualChannelsComponent;
            // Registers OnData once for every virtual channel; the per-sample logic is later
            // swapped in through onDataAction.
            this.virtualChannelsComponent.SetCallbacksForAllVirtualChannels(
                OnData,
                null);

            MaxNumberOfErrors = maxNumberOfErrors;

            this.projectExportPath = projectExportPath;
        }

        /// <summary>
        /// Collects sampleCount entries for each requested type and completes with the filled
        /// sample, or cancels after timeout milliseconds, so awaiting callers get a
        /// TaskCanceledException. A zero sampleCount or a missing digitizer gives a null result.
        /// Example: for Signals and ObjectTracking with sampleCount 3, it completes after 6
        /// entries, and a fourth Signals frame is ignored.
        /// </summary>
        public Task<RobotMeasurementSample> SampleAsync(int sampleCount, Vector3D robotPosition, DateTime robotPositionTime, RobotMeasurementTouchTriggerEvent triggerEvent, int timeout, IEnumerable<ChannelDataFormatType> types, bool writeToFile)
        {
            var sample = new RobotMeasurementSample(robotPosition, robotPositionTime);

            if (sampleCount == 0)
            {
                return Task.FromResult<RobotMeasurementSample>(null);
            }

            var digitizer = GetDigitizer();
            if (digitizer == null)
            {
                return Task.FromResult<RobotMeasurementSample>(null);
            }

            var tcs = new TaskCompletionSource<RobotMeasurementSample>();

            var dataLock = new object();
            var timedOut = false;
            // The handler is installed before the digitizer is enabled below, so early frames
            // reach it. dataLock makes the count check and AddData atomic against the timeout
            // task, and after timedOut is set late data is ignored.
            onDataAction = data =>
            {
                lock (dataLock)
                {
                    if (timedOut || sample.Data.Count() == types.Count() * sampleCount)
                    {
                        return;
                    }

                    ChannelDataFormatType type = ChannelDataToChannelDataFormatType(data);

                    if (sample.Data.Count(d => d.Type == type) >= sampleCount)
                    {
                        return;
                    }

                    sample.AddData(data, triggerEvent);

                    if (sample.Data.Count() != types.Count() * sampleCount)
                    {
                        return;
                    }
                }

                // Runs outside the lock, only for the call that completed the sample. Writing
                // needs the dataFileHandler created by StartMeasurement.
                if (writeToFile)
                {
                    dataFileHandler.WriteRobotMeasurementSample(sample);
                }

                numberOfSamples++;
                onDataAction = null;
                digitizer.IsDataStreamEnabled = false;
                // Only the first of TrySetResult and TrySetCanceled settles the task; the other
                // call does nothing.
                tcs.TrySetResult(sample);
            };

            // Fire-and-forget timer whose task is not awaited. It cancels only if the sample is
            // still incomplete when the delay ends.
            Task.Factory.StartNew(async () =>
            {
                await Task.Delay(timeout);
                lock (dataLock)
                {
                    if (sample.Data.Count() == types.Count() * sampleCount)
                    {
                        return;
                    }

                    timedOut = true;
                }

                onDataAction = null;
                digitizer.IsDataStreamEnabled = false;
                tcs.TrySetCanceled();
            });

            // Not awaited; the returned task completes from the data handler or the timer, not
            // from this call.
            digitizer.EnableNumSamplesAsync(true, sampleCount);
            return tcs.Task;
        }

        /// <summary>
        /// Returns false on any exception, in which case numberOfSamples is not incremented.
        /// </summary>
        public bool WriteRobotMeasurementSample(RobotMeasurementSample sample)
        {
            try
            {
                dataFileHandler.WriteRobotMeasurementSample(sample);
                numberOfSamples++;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Writes a placeholder row shaped like the last row of each type: a new timestamp first,
        /// then 0 for all-digit fields and invalid for the rest. Example: t;12;-5;ab; becomes
        /// time;0;invalid;invalid;, and an empty middle field counts as all digits and becomes 0.
        /// Each type needs more than one row written already, or nothing is written and false is
        /// returned.
        /// </summary>
        public bool GenerateInvalidData(int sampleCount, Vector3D robotPosition, DateTime robotPositionTime, IEnumerable<ChannelDataFormatType> types)
        {
            try
            {
                // Get all lines, replace numbers wit 0 and other data with 'invalid'
                var lastLines = new Dictionary<ChannelDataFormatType, string>();
                foreach (var type in types)
                {
                    if (dataFileHandler.GetNumberOfRowsWritten(type) > 1)
                    {
                        var line = dataFileHandler.GetLastWrittenLine(type);
                        if (!string.IsNullOrEmpty(line))
                        {
                            lastLines.Add(type, line);
                        }
                    }
                }

                // Something went wrong when fetching last saved line
                if (lastLines.Count != types.Count())
                {
                    return false;
                }

                foreach (var pairs in lastLines)
                {
                    var list = pairs.Value.Split(';');
                    var lineToWrite = robotPositionTime.ToFileNameFriendlyString() + ";";
                    for (int i = 1; i < list.Length; i++)
                    {
                        // Skips the empty field after a trailing separator so the row gains no
                        // extra column.
                        if ((i == list.Length - 1) && (string.IsNullOrEmpty(list[i])))
                        {
                            break;
                        }

                        if (list[i].All(char.IsDigit))
                        {
                            lineToWrite += "0;";
                        }
                        else
                        {
                            lineToWrite += "invalid;";
                        }
                    }

                    dataFileHandler.WriteLine(pairs.Key, lineToWrite);
                }

                dataFileHandler.WriteRobotPosition(robotPosition, robotPositionTime);

                numberOfSamples++;

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public uint GetNumberOfSamplesForType(ChannelDataFormatType type)
        {
            try
            {
                // Returns 0 before StartMeasurement has created a handler, for a type with no file
                // yet, or on any exception.
                return dataFileHandler?.GetNumberOfRowsWritten(type) ?? 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Declared async void, so callers cannot await it, and the device information file may be
        /// written after it returns. projectExportPath is concatenated directly, so it must already
        /// end with a separator.
        /// </summary>
        public async void StartMeasurement(RobotMeasurementConfiguration configuration, RobotMeasurementTestResult result)
        {
            numberOfSamples = 0;

            result.StartTime = DateTime.Now.ToString();
            dataFileHandler = new RobotMeasurementDataFileHandler(projectExportPath + DateTime.Now.ToFileNameFriendlyString() + @"\");

            dataFileHandler.CreateRobotMeasurementConfigurationFile(configuration);

            // Device information is written only for a ZForceGadget, and skipped when the platform
            // query returns null.
            if (GetDigitizer()?.Gadget is ZForceGadget gadget)
            {
                var deviceInfo = await gadget.GetPlatformInformationAsync();
                if (deviceInfo == null)
                {
                    return;
                }

                dataFileHandler.CreateDeviceInformationFile(deviceInfo);
            }
        }

        public void EndMeasurement(RobotMeasurementTestResult result)
        {
            // Detaches any pending sample handler so data arriving after the end is dropped.
            onDataAction = null;

            result.EndTime = DateTime.Now.ToString();

            result.NumberOfErrors = NumberOfErrors;
            result.NumberOfSamples = numberOfSamples;

            // Streams are closed before the result file is written. Both calls are skipped if
            // StartMeasurement never ran.
            dataFileHandler?.CloseAllStreams();
            dataFileHandler?.CreateRobotMeasurementTestResultFile(result);
        }

        public void OpenMeasurementDataFolder()
        {
            dataFileHandler?.OpenFolderInExplorer();
        }

        /// <summary>
        /// Every call is counted, but the event is raised only when MaxNumberOfErrors is non-zero.
        /// </summary>
        public void RaiseErrorOccurred(string reason)
        {
            NumberOfErrors++;

            if (MaxNumberOfErrors != 0)
            {
                ErrorOccurred.Raise(this, new ErrorOccurredEventArgs(reason));
            }
        }

        public ZForceDigitizer GetDigitizer()
        {
            // Null when the source device is not an IVirtualZForceDevice or its digitizer is not a
            // ZForceDigitizer.
            return (virtualChannelsComponent.GetVirtualSourceDevice() as IVirtualZForceDevice)?.GetZForceDigitizer() as ZForceDigitizer;
        }

        /// <summary>
        /// Checked in this order, so data implementing several interfaces maps to the first match.
        /// Anything else throws, and OnData turns that into a logged warning.
        /// </summary>
        private static ChannelDataFormatType ChannelDataToChannelDataFormatType(IChannelData data)
        {
            if (data is ISignalsData)
            {
                return ChannelDataFormatType.Signals;
            }

            if (data is ITrackingData)
            {
                return ChannelDataFormatType.ObjectTracking;
            }

            if (data is IGestureData)
            {
                return ChannelDataFormatType.Gestures;
            }

            throw new NotSupportedException("Data type not supported.");
        }

        /// <summary>
        /// Exceptions from the current handler are logged as warnings and not passed back to the
        /// channel callback.
        /// </summary>
        private void OnData(IChannelData channelData)
        {
            try
            {
                onDataAction?.Invoke(channelData);
            }
            catch (Exception ex)
            {
                this.LogWarning(ex.ToString());
            }
        }
    }
}
