/*
 * simulates the platform device of a gadget: it answers information, device count, I2C address,
 * error and threshold requests from its own fixed state. It keeps fixed IR LED levels and derives
 * which LEDs are open from the low bound of the stored open thresholds. UpdateOpenIrLeds runs at
 * construction and after each thresholds request. Each LED whose open state changes is appended to
 * the error log and announced as a status notification, so the log grows over the instance's life.
 * The error information and open/short replies are built from that same open state.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Aldatro.DeviceInterface.Api.Device;
using Aldatro.DeviceInterface.Api.Payloads;
using Aldatro.DeviceInterface.Message;
using Aldatro.DeviceInterface.Message.ErrorInformation;
using Aldatro.DeviceInterface.Message.ErrorNotifications;
using Aldatro.DeviceInterface.Message.ErrorThresholds;
using Aldatro.Common.Model.Enums;
using AsicType = Aldatro.Products.Configuration.Model.AsicType;
using ResetCause = Aldatro.Common.ZForce.Communication.ErrorNotifications.ResetCauses;

namespace Aldatro.DeviceInterface.Simulator
{
    // the platform of a simulated gadget: its information and devices, and the error state of its one ASIC, whose IR LEDs
    // each read a level; a LED below the low bound of the open thresholds is open, and each change of that is logged in
    // the error log and reported in a status notification
    internal class SimulatorPlatformDevice : SimulatorDevice
    {
        private const int Session = 1;
        private const int IrPdCount = 4;

        /// <summary>
        /// shared by all instances and bumped atomically, so each platform built in the process
        /// gets a distinct serial number
        /// </summary>
        private static int lastSerialNumber;

        /// <summary>
        /// with the default low bound of 5 only LED 1 (level 3) is open, so construction already
        /// logs and notifies one open entry
        /// </summary>
        private readonly int[] irLedLevels = { 120, 3, 118, 121 };
        private readonly bool[] openIrLeds = new bool[4];
        private readonly ErrorThresholdsData errorThresholds = new ErrorThresholdsData
        {
            AsicsThresholds = new[]
            {
                new AsicThresholdsData { AsicIdentifier = 0, IrLedOpenThresholds = Thresholds(), IrLedShortThresholds = Thresholds(), IrPdOpenThresholds = Thresholds(), IrPdShortThresholds = Thresholds() }
            },
            VisibleLedDriversThresholds = new VisibleLedDriverThresholdsData[0]
        };
        /// <summary>
        /// starts with one hard reset entry for the session; open state changes are appended after
        /// it
        /// </summary>
        private readonly List<ErrorLogData> errorLog = new List<ErrorLogData> { new ErrorLogData { SessionIdentifier = Session, ResetCause = ResetCause.Hard } };
        private readonly byte[] mcuUniqueIdentifier = new byte[12];

        public SimulatorPlatformDevice(Simulator simulator, int address) : base(simulator, address)
        {
            // a 96-bit unique identifier of its own
            var serialNumber = Interlocked.Increment(ref lastSerialNumber);
            // writes the serial big-endian into the last 4 bytes and leaves the first 8 zero, e.g.
            // serial 258 gives byte 10 = 1 and byte 11 = 2
            for (var i = 0; i < 4; i++)
                mcuUniqueIdentifier[11 - i] = (byte)(serialNumber >> (8 * i));
            // sends notifications through the simulator during construction, before the device has
            // handled any message
            UpdateOpenIrLeds();
        }

        public override DeviceAddress GetDeviceAddress()
        {
            return new DeviceAddress(DeviceType.Platform, Address);
        }

        protected override bool HandleDeviceMessage(IMessage message)
        {
            // requests for another address count as handled and get no reply
            if (!message.DeviceAddress.Equals(GetDeviceAddress()))
                return true;

            IMessage responseMsg = null;
            switch (message.PayloadType)
            {
                case PayloadType.DeviceInformation:
                    responseMsg = HandleDeviceInformation(message);
                    break;
                case PayloadType.DeviceCount:
                    responseMsg = GetDeviceCount();
                    break;
                case PayloadType.I2CAddress:
                    responseMsg = new Message<I2CAddressData>(MessageType.Response, PayloadType.I2CAddress,
                        new I2CAddressData { Address = 0x50 + Address }, GetDeviceAddress());
                    break;
                case PayloadType.ErrorInformation:
                    responseMsg = Response(PayloadType.ErrorInformation, new ErrorInformationData
                    {
                        Asics = new[]
                        {
                            new AsicInformationData
                            {
                                Index = 0,
                                IrLeds = openIrLeds.Select(Diode).ToArray(),
                                IrPds = new bool[IrPdCount].Select(Diode).ToArray()
                            }
                        }
                    });
                    break;
                case PayloadType.OpenShort:
                    responseMsg = Response(PayloadType.OpenShort, new OpenShortInformationData
                    {
                        TotalNumErrors = openIrLeds.Count(open => open),
                        AsicOpenShortInformations = new[]
                        {
                            new AsicOpenShortInformation
                            {
                                AsicIndex = 0,
                                LedsOpen = openIrLeds.ToArray(),
                                LedsShort = new bool[openIrLeds.Length],
                                PdsOpen = new bool[IrPdCount],
                                PdsShort = new bool[IrPdCount]
                            }
                        }
                    });
                    break;
                case PayloadType.ErrorThresholds:
                    // the reply carries the stored thresholds after Merge, and the open states are
                    // recomputed only after that reply. Any changes therefore reach the host as
                    // notifications after it, e.g. a low bound of 119 also opens LED 2 (level
                    // 118).
                    Merge(errorThresholds, message.Payload);
                    Simulator.SendMessage(Response(PayloadType.ErrorThresholds, errorThresholds));
                    UpdateOpenIrLeds();
                    return true;
                case PayloadType.ErrorLog:
                    // the log's entries follow as status notifications, the last one marked
                    Simulator.SendMessage(Response(PayloadType.ErrorLog, message.Payload));
                    foreach (var entry in errorLog.Concat(new[] { new ErrorLogData { SessionIdentifier = Session, IsLastEntry = true } }))
                        SendStatusNotification(new StatusNotification { ErrorLog = entry });
                    return true;
                default:
                    return false;
            }

            Simulator.SendMessage(responseMsg);

            return true;
        }

        /// <summary>
        /// all fields are constant except the MCU identifier, which differs per instance
        /// </summary>
        private IMessage HandleDeviceInformation(IMessage message)
        {
            var response = new DeviceInformationData
            {
                PlatformInformation = new PlatformInformation
                {
                    PlatformVersion = new Api.Version(1, 0),
                    ProtocolVersion = new Api.Version(1, 6),
                    AsicType = AsicType.NN1001,
                    BuildDate = "xxx",
                    BuildTime = "xxx",
                    FirmwareVersion = new Api.Version(1, 0),
                    HardwareIdentifier = "xxx",
                    HardwareVersion = "xxx",
                    MCUUniqueIdentifier = mcuUniqueIdentifier,
                    NumberOfAsics = 1,
                    PlatformReference = "xxx",
                    ProjectReference = "xxx"
                }
            };
            return new Message<DeviceInformationData>(MessageType.Response, PayloadType.DeviceInformation,
                response, GetDeviceAddress());
        }
        private void UpdateOpenIrLeds()
        {
            // if any level of the thresholds is missing the bound falls back to 0, and since no
            // level is below 0 every LED is then closed
            var openBelow = errorThresholds.AsicsThresholds?.FirstOrDefault()?.IrLedOpenThresholds?.Low ?? 0;
            for (var led = 0; led < irLedLevels.Length; led++)
            {
                // skips LEDs whose stored open flag already equals the computed one, so only
                // changes produce log entries and notifications
                if (openIrLeds[led] == irLedLevels[led] < openBelow)
                    continue;

                // flipping here sets the flag to the computed state, because it differed
                openIrLeds[led] = !openIrLeds[led];
                var entry = new ErrorEntryData { Asic = new AsicErrorEntryData { Index = 0, IrLedIndex = led, Open = openIrLeds[led] } };
                errorLog.Add(new ErrorLogData { SessionIdentifier = Session, ErrorEntry = entry });
                SendStatusNotification(new StatusNotification { Error = new ErrorNotificationData { ErrorEntry = entry } });
            }
        }

        private void SendStatusNotification(StatusNotification statusNotification)
        {
            Simulator.SendMessage(new Message<StatusNotification>(MessageType.Notification, PayloadType.StatusNotification, statusNotification, GetDeviceAddress()));
        }

        /// <summary>
        /// shaped as (value, index) to serve as a Select selector
        /// </summary>
        private static DiodeComponentInformationData Diode(bool open, int index)
        {
            return new DiodeComponentInformationData { Index = index, Open = open, OpenApplicable = true, Short = false, ShortApplicable = true };
        }

        private static ThresholdsData Thresholds()
        {
            // each call returns a new object, so the four threshold kinds do not share one
            // instance
            return new ThresholdsData { Low = 5, High = 200 };
        }

        private IMessage GetDeviceCount()
        {
            var payload = new DeviceCountData
            {
                NumDevices = Simulator.Devices.Count()-1,
                NumCoreDevices = Simulator.Devices.Count(d=>d.GetType()==typeof(SimulatorCoreDevice)),
                NumAirDevices = Simulator.Devices.Count(d=>d.GetType()==typeof(SimulatorAirDevice)),
                NumPlusDevices = 0,
                NumLightingDevices = Simulator.Devices.Count(d=>d.GetType()==typeof(SimulatorLightingDevice))
            };

            return new Message<DeviceCountData>(MessageType.Response, PayloadType.DeviceCount,
                payload, GetDeviceAddress());
    }
    }
}
