/*
 * Drives digital output lines on a National Instruments DAQmx device to signal pass, fail and
 * start to external equipment. The constructor resolves the three output line names once, and the
 * connected flag gates every public call. ReportResult and SendStartSignal hand a channel to
 * StartSendingSignal, which runs on a background task: under a lock it cancels and awaits the
 * running pulse, then starts the next one. SendSignal holds the line high for a set time and then
 * drives it low. StopSendingSignal and ResetDevice cancel the pulse, and ResetDevice also resets
 * the hardware.
 */
using NationalInstruments.DAQmx;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;

namespace Aldatro.Workbench.ProductionTools.Model
{
    public class AirSensorProductionTestExternalSignalHandler
    {
        /// <summary>
        /// These ids are substrings matched against the device's physical line names.
        /// </summary>
        private string passedSignalChannelId;
        private string failedSignalChannelId;
        private string startSignalChannelId;
        /// <summary>
        /// These are the full physical line names found by SetChannels; they stay null when no
        /// matching device was found.
        /// </summary>
        private string passedSignalChannel;
        private string failedSignalChannel;
        private string startSignalChannel;
        private string productType;
        private string deviceId;
        /// <summary>
        /// Sleep in ms between rewrites of the high level, which also sets how often cancellation
        /// is checked.
        /// </summary>
        private int sendSignalDelay;
        private int sendSignalDuration;
        private bool connected;
        /// <summary>
        /// This is the latest pulse task and its token source; both are replaced only inside
        /// sendSignalLock.
        /// </summary>
        private Task sendSignalTask;
        private CancellationTokenSource sendSignalCT;
        private readonly object sendSignalLock = new object();

        public AirSensorProductionTestExternalSignalHandler(string productType, string deivceId, string passedSignalChannelId, string failedSignalChannelId, string startSignalChannelId, int sendSignalDelay, int sendSignalDuration)
        {
            this.passedSignalChannelId = passedSignalChannelId;
            this.failedSignalChannelId = failedSignalChannelId;
            this.startSignalChannelId = startSignalChannelId;
            this.productType = productType;
            this.deviceId = deivceId;
            this.sendSignalDelay = sendSignalDelay;
            this.sendSignalDuration = sendSignalDuration;

            // SetChannels runs only here, so a device attached after construction is never picked
            // up.
            connected = SetChannels();
        }

        private bool SetChannels()
        {
            if (CheckForAvailableDevice() == false)
            {
                return false;
            }

            // First throws InvalidOperationException when no line contains the id, and that
            // exception escapes the constructor.
            var target = DaqSystem.Local.GetPhysicalChannels(PhysicalChannelTypes.DOLine, PhysicalChannelAccess.External).Where(s => s.Contains(deviceId));
            passedSignalChannel = target.First(s => s.Contains(passedSignalChannelId));
            failedSignalChannel = target.First(s => s.Contains(failedSignalChannelId));
            startSignalChannel = target.First(s => s.Contains(startSignalChannelId));
            return true;
        }

        public bool ReportResult(bool result)
        {
            if (!connected)
            {
                return false;
            }

            if (string.IsNullOrEmpty(passedSignalChannel) || string.IsNullOrEmpty(failedSignalChannel))
            {
                return false;
            }

            var channel = result ? passedSignalChannel : failedSignalChannel;

            // This returns before the pulse starts, so true means only that the pulse was queued.
            StartSendingSignal(channel);

            return true;
        }

        public bool SendStartSignal()
        {
            if (!connected)
            {
                return false;
            }

            if (string.IsNullOrEmpty(startSignalChannel))
            {
                return false;
            }

            var channel = startSignalChannel;

            StartSendingSignal(channel);

            return true;
        }

        public void ResetDevice()
        {
            // The running pulse is cancelled and awaited so its DAQmx task is disposed before the
            // device is reset.
            sendSignalCT?.Cancel();
            sendSignalTask?.Wait();

            // If the device is absent, this returns without resetting anything.
            if (DaqSystem.Local.Devices.Any(d => DaqSystem.Local.LoadDevice(d).ProductType.Equals(productType) && d.Equals(deviceId)) == false)
                return;

            DaqSystem.Local.LoadDevice(deviceId).Reset();
        }

        public void StopSendingSignal()
        {
            // This does not wait, but SendSignal still drives the line low when it exits.
            sendSignalCT?.Cancel();
        }

        // cancels the signal being sent and sends this one after it, one at a time
        private void StartSendingSignal(string channel)
        {
            // The outer task keeps the caller from blocking while the previous pulse is awaited.
            Task.Run(() =>
            {
                lock (sendSignalLock)
                {
                    sendSignalCT?.Cancel();
                    sendSignalTask?.Wait();
                    // The inner task captures the local cts, so it checks its own token even after
                    // the field is replaced.
                    var cts = new CancellationTokenSource();
                    sendSignalCT = cts;

                    sendSignalTask = Task.Run(() =>
                    {
                        // A pulse cancelled before it starts is skipped entirely.
                        if (!cts.Token.IsCancellationRequested)
                            SendSignal(cts.Token, channel);
                    });
                }
            });
        }

        private void SendSignal(CancellationToken cancellationToken, string channel)
        {
            using (NationalInstruments.DAQmx.Task myTask = new NationalInstruments.DAQmx.Task())
            {

                myTask.DOChannels.CreateChannel(channel, "", ChannelLineGrouping.OneChannelForEachLine);

                DigitalSingleChannelWriter writer = new DigitalSingleChannelWriter(myTask.Stream);

                //keep it on for sendSignalDuration ms
                var now = DateTime.UtcNow;
                // Example: with a duration of 500 and a delay of 100, the line is written high
                // about five times. Cancellation is seen only after each sleep. With a duration of
                // 0, only the low write runs.
                while ((DateTime.UtcNow - now).TotalMilliseconds < sendSignalDuration)
                {
                    writer.WriteSingleSampleSingleLine(true, true);
                    Thread.Sleep(sendSignalDelay);
                    if (cancellationToken.IsCancellationRequested)
                    {
                        break;
                    }
                }

                // The line is driven low on every exit from the loop, whether it ended by time or
                // by cancellation.
                writer.WriteSingleSampleSingleLine(true, false);
            }
        }

        private bool CheckForAvailableDevice()
        {
            // Each device is loaded to compare its product type as well as its name.
            return DaqSystem.Local.Devices.Any(device => DaqSystem.Local.LoadDevice(device).ProductType.Equals(productType) && device.Equals(deviceId));
        }
    }

}
