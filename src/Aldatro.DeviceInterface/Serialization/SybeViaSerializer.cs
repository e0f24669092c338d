/*
 * Decodes two fixed-size device reports, signal samples and touch records, into notification
 * messages, and answers configuration and query requests locally from constants and a small state.
 * Serialize writes nothing. Deserialize checks the report id and the remaining length at the read
 * position. StaticResponse builds the replies, and Enable and OperationMode requests that carry
 * values pass through UpdateOperationState. That method sets the enabled flag and mode dictionary,
 * which SignalsEnabled and TouchesEnabled read under the same lock. Both report false until an
 * enabling request and a mode request setting the matching mode true have arrived, in either
 * order.
 */
using System;
using System.Collections.Generic;
using Aldatro.DeviceInterface.Message;
using Aldatro.DeviceInterface.Api.Device;
using Aldatro.DeviceInterface.Api.Payloads;
using Aldatro.Common.Model.Enums;

namespace Aldatro.DeviceInterface.Serialization
{
    class SybeViaSerializer : ISerializer
    {
        /// <summary>
        /// Report ids are compared with the first byte at the read position.
        /// </summary>
        public const int ReportIdSignals = 0x05;
        public const int ReportIdTouches = 0x06;
        /// <summary>
        /// Full byte lengths of each report; position advances by the whole length even where fewer
        /// bytes are decoded.
        /// </summary>
        public const int SignalsSize = 1556;
        public const int TouchesSize = 36;

        /// <summary>
        /// Set only through StaticResponse requests; both start empty or false, so no stream counts
        /// as enabled until requests arrive.
        /// </summary>
        Dictionary<OperationMode, bool> operationModes = new Dictionary<OperationMode, bool>();
        readonly object operationStateLock = new object();
        bool isEnabled = false;

        /// <summary>
        /// Leaves position unchanged, so outgoing messages produce no bytes.
        /// </summary>
        public void Serialize(IMessage message, byte[] buffer, ref int position)
        {
            // Not supported.
        }

        public IMessage Deserialize(byte[] buffer, ref int position, int bufferLength)
        {
            // A report is decoded only when all of its bytes are present; a short tail or an
            // unknown id falls through to return null without moving position.
            if ((bufferLength - position) >= SignalsSize && buffer[position] == ReportIdSignals)
            {
                Vector signals;
                // The first six bytes are header, so samples come from bytes 6 to 1545 and the
                // last ten bytes of the report are skipped.
                signals = new Vector { DataType = VectorDataType.uint8, Shape = new int[] { 1, 1540 }, Data = new ushort[1540] };
                for (int i = 0; i < 1540; i++)
                {
                    // Each byte is scaled by 16, so a raw 15 becomes 240 and 255 becomes 4080.
                    signals.Data[i] = (ushort)(buffer[position + 6 + i] * 16);
                }

                position += SignalsSize;
                return new Message<Vector>(MessageType.Notification, PayloadType.AirSignals, signals, new DeviceAddress(DeviceType.Air, 0));
            }
            else if ((bufferLength - position) >= TouchesSize && buffer[position] == ReportIdTouches)
            {
                RawTouchData touchData = new RawTouchData();
                // The count byte at offset 4 is capped by how many 14-byte records fit after the
                // 6-byte header: (36 - 6) / 14 = 2, so at most two touches are read even if the
                // byte claims more.
                int touchCount = Math.Min((int)buffer[position + 4], (TouchesSize - 6) / 14);
                touchData.Data = new byte[touchCount][];
                for (int i = 0; i < touchCount; i++)
                {
                    // Touch 0 starts at byte 6 and touch 1 at byte 20, ending at byte 34 of the
                    // 36.
                    int offset = position + 6 + i * 14;
                    // The ten output bytes follow the field order advertised by the TouchFormat
                    // reply, and each two-byte field takes its higher-offset byte first, swapping
                    // the pair.
                    touchData.Data[i] = new byte[10];
                    // Status / id.
                    touchData.Data[i][0] = buffer[offset + 10];
                    // Event.
                    touchData.Data[i][1] = buffer[offset + 12];
                    // X location.
                    touchData.Data[i][2] = buffer[offset + 1];
                    touchData.Data[i][3] = buffer[offset + 0];
                    // Y location.
                    touchData.Data[i][4] = buffer[offset + 3];
                    touchData.Data[i][5] = buffer[offset + 2];
                    // X size.
                    touchData.Data[i][6] = buffer[offset + 5];
                    touchData.Data[i][7] = buffer[offset + 4];
                    // Y size.
                    touchData.Data[i][8] = buffer[offset + 7];
                    touchData.Data[i][9] = buffer[offset + 6];
                }

                position += TouchesSize;
                return new Message<RawTouchData>(MessageType.Notification, PayloadType.TouchNotifications, touchData, new DeviceAddress(DeviceType.Air, 0));
            }
            
            // No complete report with a known id at position.
            return null;
        }

        public IPrettyFormattable ToStructuredIntermediateRepresentation(byte[] data)
        {
            // Not implemented.
            return null;
        }

        /// <summary>
        /// Replies are built here instead of being sent to the device; payload types without a case
        /// return null.
        /// </summary>
        public IMessage StaticResponse(IMessage message)
        {
            IMessage response = null;

            switch (message.PayloadType)
            {
                case PayloadType.Enable:
                    EnableData enableRequest = (EnableData)message.Payload;
                    // A request carrying an option updates the state and is echoed back; one
                    // without an option is a query for the current flag.
                    if (enableRequest.EnableOption.HasValue)
                    {
                        UpdateOperationState(message);
                        response = new Message<EnableData>(MessageType.Response, PayloadType.Enable, enableRequest, message.DeviceAddress);
                    }
                    else
                    {
                        EnableData enableResponse = new EnableData();
                        // The flag is read under the lock that UpdateOperationState writes it
                        // under.
                        lock (operationStateLock)
                        {
                            enableResponse.EnableOption = isEnabled ? EnableOptions.Enable : EnableOptions.Disable;
                            enableResponse.NumSamples = 0;
                            response = new Message<EnableData>(MessageType.Response, PayloadType.Enable, enableResponse, message.DeviceAddress);
                        }
                    }
                    break;

                case PayloadType.TouchFormat:
                    TouchFormatData touchFormatPayload = new TouchFormatData();
                    // This list must stay in step with the byte order Deserialize writes into each
                    // touch record.
                    touchFormatPayload.TouchDataFields = new TouchBitKey[]
                    { TouchBitKey.Id,
                      TouchBitKey.Event,
                      TouchBitKey.LocXByte1,
                      TouchBitKey.LocXByte2,
                      TouchBitKey.LocYByte1,
                      TouchBitKey.LocYByte2,
                      TouchBitKey.SizeXByte1,
                      TouchBitKey.SizeXByte2,
                      TouchBitKey.SizeYByte1,
                      TouchBitKey.SizeYByte2
                    };
                    response = new Message<TouchFormatData>(MessageType.Response, PayloadType.TouchFormat, touchFormatPayload, message.DeviceAddress);
                    break;

                case PayloadType.OperationMode:
                    OperationModeData operationModePayload = (OperationModeData)message.Payload;
                    // A non-empty mode set replaces the stored modes and is echoed; an empty one
                    // is a query answered with the stored dictionary.
                    if (operationModePayload.OperationModes.Count > 0)
                    {
                        UpdateOperationState(message);
                        response = new Message<OperationModeData>(MessageType.Response, PayloadType.OperationMode, operationModePayload, message.DeviceAddress);
                    }
                    else
                    {
                        OperationModeData responsePayload = new OperationModeData
                        {
                            OperationModes = operationModes
                        };
                        response = new Message<OperationModeData>(MessageType.Response, PayloadType.OperationMode, responsePayload, message.DeviceAddress);
                    }
                    break;

                case PayloadType.Frequency:
                    // This and the following replies are constants that depend on neither the
                    // request payload nor the stored state.
                    response = new Message<FrequencyData>(MessageType.Response, PayloadType.Frequency, new FrequencyData(), message.DeviceAddress);
                    break;

                case PayloadType.Resolution:
                    response = new Message<ResolutionData>(MessageType.Response, PayloadType.Resolution, new ResolutionData { X = 300, Y = 100, Z = 0 }, message.DeviceAddress);
                    break;

                case PayloadType.DeviceInformation:
                    DeviceInformationData deviceInformationPayload = new DeviceInformationData
                    {
                        DeviceInformation = new DeviceInformation
                        {
                            ProductVersion = new Aldatro.DeviceInterface.Api.Version(1, 0)
                        },
                        PlatformInformation = new PlatformInformation
                        {
                            HardwareIdentifier = "FF",
                            MCUUniqueIdentifier = new byte[1],
                        },
                        StorageInformation = new StorageInformation()
                    };
                    response = new Message<DeviceInformationData>(MessageType.Response, PayloadType.DeviceInformation, deviceInformationPayload, message.DeviceAddress);
                    break;

                case PayloadType.DeviceCount:
                    response = new Message<DeviceCountData>(MessageType.Response, PayloadType.DeviceCount, new DeviceCountData(0, 1, 0, 0), message.DeviceAddress);
                    break;

                case PayloadType.SignalsLayout:
                    Vector layout;
                    // 100 values, filling the declared 2 by 50 shape.
                    layout = new Vector { DataType = VectorDataType.uint16, Shape = new int[] { 2, 50 }, Data = new ushort[] {
                        0,24,48,72,96,120,144,168,192,216,
                        240,264,288,312,336,360,384,408,432,456,
                        480,504,528,552,576,600,
                        623,645,666,686,705,723,740,756,771,785,798,810,821,831,840,848,855,861,866,870,
                        873,875,876,876,876,876,
                        877,879,882,886,891,897,904,912,921,931,942,
                        954,967,981,996,1012,1029,1047,1066,1086,1107,1129,
                        1152,1176,1200,1224,1248,1272,1296,1320,1344,1368,1392,1416,1440,1464,1488,1512,1536,1560,1584,1608,1632,1656,1680,1704,1728,1752
                    } };
                    response = new Message<SignalsLayout>(MessageType.Response, PayloadType.SignalsLayout, new SignalsLayout(layout), message.DeviceAddress);
                    break;

                case PayloadType.DeviceConfiguration:
                    DeviceConfigurationData deviceConfigurationData = new DeviceConfigurationData();
                    // The high bounds work out to 3528 for X and 3301 for Y.
                    deviceConfigurationData.SubTouchActiveArea = new SubTouchActiveArea
                    {
                        LowBoundX = 0, HighBoundX = 3999 - 471,
                        LowBoundY = 0, HighBoundY = 3999 - 698,
                    };
                    response = new Message<DeviceConfigurationData>(MessageType.Response, PayloadType.DeviceConfiguration, deviceConfigurationData, message.DeviceAddress);
                    break;
            }

            return response;
        }

        /// <summary>
        /// True only when the Signals key exists and is true and the device is enabled; a missing
        /// key counts as false.
        /// </summary>
        public bool SignalsEnabled()
        {
            bool signal = false;
            lock (operationStateLock)
            {
                signal = operationModes.ContainsKey(OperationMode.Signals) &&
                    operationModes[OperationMode.Signals];
            }
            return signal && isEnabled;
        }

        /// <summary>
        /// Same check as SignalsEnabled, for the Detection mode.
        /// </summary>
        public bool TouchesEnabled()
        {
            bool touch = false;
            lock (operationStateLock)
            {
                touch = operationModes.ContainsKey(OperationMode.Detection) &&
                    operationModes[OperationMode.Detection];
            }
            return touch && isEnabled;
        }

        /// <summary>
        /// Reached only after StaticResponse has checked that the request carries a value; an
        /// Enable without an option changes nothing here.
        /// </summary>
        void UpdateOperationState(IMessage message)
        {
            lock (operationStateLock)
            {
                if (message.PayloadType == PayloadType.Enable)
                {
                    EnableData enableData = (EnableData)message.Payload;
                    if (enableData.EnableOption.HasValue)
                    {
                        isEnabled = enableData.EnableOption.Value == EnableOptions.Enable;
                        return;
                    }
                }
                else if (message.PayloadType == PayloadType.OperationMode)
                {
                    OperationModeData operationsData = (OperationModeData)message.Payload;
                    // The whole mode set is replaced rather than merged, so modes absent from the
                    // request no longer count as enabled.
                    operationModes = operationsData.OperationModes;
                }
            }
        }
    }
}
