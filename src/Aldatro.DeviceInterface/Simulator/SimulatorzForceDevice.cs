/*
 * Answers the set-up requests of a simulated core or air device and streams its notifications.
 * HandleDeviceMessage answers touch format, enable, operation mode and device information itself.
 * For any other payload type held in settings, it writes the request into the stored value and
 * answers with the result, and every answer goes out through Simulator.SendMessage. Enable and
 * operation mode requests change the enabled flag and the mode table, and UpdateStreamingChannels
 * then recomputes which channels are on. The simulator's timer calls SendStreamingData, which
 * sends what the channels produce and counts down a sample limit that disables the device at zero.
 */
using System.Collections.Generic;
using System.Linq;
using Aldatro.DeviceInterface.Api.Payloads;
using Aldatro.DeviceInterface.Message;

namespace Aldatro.DeviceInterface.Simulator
{
    // a simulated zForce device (core or air): it answers the requests that gadget and device set-up send, and while
    // it is enabled it streams the notifications of the streaming channels whose operation mode is on
    internal abstract class SimulatorzForceDevice : SimulatorDevice
    {
        private const int StreamingPeriodMs = 50;

        // the fields of a touch as the serializer writes them: one byte each
        private static readonly TouchBitKey[] TouchFields =
        {
            TouchBitKey.Id, TouchBitKey.Event, TouchBitKey.LocXByte1, TouchBitKey.LocYByte1, TouchBitKey.SizeXByte1, TouchBitKey.SizeYByte1
        };

        /// <summary>
        /// This table also serves as the lock for enabled, remainingSamples and itself. A mode
        /// missing from it counts as off, and Reset clears it, which turns every channel off.
        /// </summary>
        private readonly Dictionary<OperationMode, bool> operationModes = new Dictionary<OperationMode, bool>();
        // the settings a request reads; the fields a request carries are written first
        private readonly Dictionary<PayloadType, object> settings = new Dictionary<PayloadType, object>
        {
            { PayloadType.Resolution, new ResolutionData { X = 4000, Y = 4000, Z = 0 } },
            { PayloadType.Frequency, new FrequencyData { Finger = 100, Stylus = 100, Idle = 10 } },
            {
                PayloadType.DeviceConfiguration, new DeviceConfigurationData
                {
                    NumberOfTrackedTouches = 2, TrackingMinDistanceMove = 0, ReferenceSignalConfig = 0, DetectionMode = DetectionMode.Default, NumberOfReportedTouches = 2,
                    SubTouchActiveArea = new SubTouchActiveArea { LowBoundX = 0, LowBoundY = 0, HighBoundX = 4000, HighBoundY = 4000, ReverseX = false, ReverseY = false, FlipXY = false, OffsetX = 0, OffsetY = 0 },
                    SizeRestriction = new SizeRestriction { MaxSizeEnabled = false, MaxSize = 0, MinSizeEnabled = false, MinSize = 0 },
                    HidDisplaySize = new HidDisplaySize { X = 4000, Y = 4000 },
                    FloatingProtection = new FloatingProtection { Enabled = false, Time = 0 }
                }
            },
            { PayloadType.TouchMode, new TouchModeData { CurrentTouchMode = TouchMode.Normal, ClickOnTouchTime = 0, ClickOnTouchRadius = 0 } },
            { PayloadType.DoubleClickPrevention, new DoubleClickPreventionData { Enabled = false, Time = 0, Radius = 0 } },
            { PayloadType.SnappingFilter, new SnappingFilterData { Enabled = false, Left = Distance(), Right = Distance(), Top = Distance(), Bottom = Distance() } }
        };
        /// <summary>
        /// Set by enable requests and cleared when the sample count runs out, both under the
        /// operationModes lock.
        /// </summary>
        private bool enabled;
        /// <summary>
        /// Holds the number of notifications left before the device disables itself, where 0 means
        /// no limit. The count covers all channels together: enabling with NumSamples 3 stops after
        /// the third notification sent from any channel.
        /// </summary>
        private int remainingSamples;

        protected SimulatorzForceDevice(Simulator simulator, int address) : base(simulator, address)
        {
            // Every zForce device has a detection channel; subclass constructors add their own
            // channels to this list after it exists.
            StreamingChannels = new List<StreamingChannel> { new DetectionChannel(StreamingPeriodMs) };
        }

        public List<StreamingChannel> StreamingChannels { get; }

        // the signals per axis that the device information reports: one axis of 110, as the AirSignalChannel sends
        protected virtual int[] SignalsPerAxis
        {
            get { return new[] { 110 }; }
        }

        protected override bool HandleDeviceMessage(IMessage message)
        {
            // A request for another address returns false, which the simulator logs as unanswered.
            if (!message.DeviceAddress.Equals(GetDeviceAddress()))
                return false;

            IMessage responseMsg;
            switch (message.PayloadType)
            {
                case PayloadType.TouchFormat:
                    responseMsg = Response(PayloadType.TouchFormat, new TouchFormatData { TouchDataFields = TouchFields });
                    break;
                case PayloadType.Enable:
                    responseMsg = Response(PayloadType.Enable, HandleEnable((EnableData)message.Payload));
                    break;
                case PayloadType.OperationMode:
                    responseMsg = Response(PayloadType.OperationMode, HandleOperationMode((OperationModeData)message.Payload));
                    break;
                case PayloadType.DeviceInformation:
                    responseMsg = Response(PayloadType.DeviceInformation, GetDeviceInformation());
                    break;
                default:
                    // Only payload types with a stored setting are answered; others return false
                    // and send nothing.
                    if (!settings.ContainsKey(message.PayloadType))
                        return false;
                    // The answer is the stored object after the request's non-null properties have
                    // been written into it.
                    responseMsg = Response(message.PayloadType, HandleSetting(message));
                    break;
            }

            // Receive holds the simulator's tickLock while this runs, so no streamed notification
            // is sent between the request and this answer.
            Simulator.SendMessage(responseMsg);
            return true;
        }

        // sends the data that the enabled channels generate at this simulation time
        internal void SendStreamingData(long simulationTime)
        {
            foreach (var channel in StreamingChannels)
            {
                // Null means the channel has nothing to send now; the channel is skipped, and
                // nothing counts against the sample limit.
                var data = channel.GenerateData(simulationTime);
                if (data == null)
                    continue;

                Simulator.SendMessage(new Message<object>(MessageType.Notification, channel.MessagePayloadType, data, GetDeviceAddress()));
                lock (operationModes)
                {
                    // Counting happens only when a limit is set, and the pre-decrement disables
                    // the device just as the count reaches zero; with 1 left, the notification
                    // just sent is the last.
                    if (remainingSamples > 0 && --remainingSamples == 0)
                    {
                        enabled = false;
                        UpdateStreamingChannels();
                    }
                }
            }
        }

        private EnableData HandleEnable(EnableData request)
        {
            lock (operationModes)
            {
                // A request with no option is a query: nothing changes and the current state is
                // returned.
                if (request.EnableOption.HasValue)
                {
                    // Any option other than Enable, Reset included, disables streaming.
                    enabled = request.EnableOption == EnableOptions.Enable;
                    // The limit applies only when enabling; a missing NumSamples gives 0, meaning
                    // no limit.
                    remainingSamples = enabled ? request.NumSamples ?? 0 : 0;
                    // Reset also clears the modes, so after re-enabling no channel streams until
                    // its mode is switched on again.
                    if (request.EnableOption == EnableOptions.Reset)
                        operationModes.Clear();
                    UpdateStreamingChannels();
                    // The request itself is echoed as the answer.
                    return request;
                }

                return new EnableData(enabled ? EnableOptions.Enable : EnableOptions.Disable, remainingSamples);
            }
        }

        private OperationModeData HandleOperationMode(OperationModeData request)
        {
            lock (operationModes)
            {
                // Modes not named in the request keep their values, and the answer lists every
                // mode set so far, not only those in the request.
                foreach (var mode in request.OperationModes)
                    operationModes[mode.Key] = mode.Value;
                UpdateStreamingChannels();

                var response = new OperationModeData();
                foreach (var mode in operationModes)
                    response.ToggleOperationMode(mode.Key, mode.Value);
                return response;
            }
        }

        private object HandleSetting(IMessage request)
        {
            // The lock spans reading the stored object, writing into it and returning it.
            lock (settings)
                return Merge(settings[request.PayloadType], request.Payload);
        }

        private static SnappingDistance Distance()
        {
            return new SnappingDistance { Inner = 0, Outer = 0 };
        }

        private DeviceInformationData GetDeviceInformation()
        {
            // Read once because the property builds a new array on each call. LEDs and PDs are
            // each half the signals per axis: 110 signals give 55 of each, and the core's 8 give
            // 4.
            var signalsPerAxis = SignalsPerAxis;
            return new DeviceInformationData
            {
                DeviceInformation = new DeviceInformation
                {
                    ProductVersion = new Api.Version(1, 0),
                    PhysicalWidth = 100,
                    PhysicalHeight = 100,
                    NumSignalAxes = signalsPerAxis.Length,
                    NumSignalsPerAxis = signalsPerAxis,
                    NumLedsPerAxis = signalsPerAxis.Select(n => n / 2).ToArray(),
                    NumPdsPerAxis = signalsPerAxis.Select(n => n / 2).ToArray(),
                    LedPdPlacementPerAxis = signalsPerAxis.Select(n => (LedPdPlacement)0).ToArray()
                }
            };
        }

        // a channel streams while the device is enabled and its operation mode is on
        private void UpdateStreamingChannels()
        {
            foreach (var channel in StreamingChannels)
            {
                bool modeOn;
                operationModes.TryGetValue(ModeOf(channel.MessagePayloadType), out modeOn);
                // A channel runs only when both conditions hold; for example, Detection on with
                // the device disabled leaves every channel off.
                channel.Enabled = enabled && modeOn;
            }
        }

        private static OperationMode ModeOf(PayloadType payloadType)
        {
            // Touch and gesture notifications fall under Detection; every other payload type falls
            // under Signals.
            return payloadType == PayloadType.TouchNotifications || payloadType == PayloadType.GestureNotifications
                ? OperationMode.Detection
                : OperationMode.Signals;
        }
    }
}
