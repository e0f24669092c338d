/*
 * Touch-sensing device that gets and sets enable state, operation mode, resolution, diagnostics,
 * configuration, touch settings and scan frequency, each through a Request message to this
 * device's address. OnInitAsync reads the touch format once into TouchFormat. HandleNotification,
 * after the base address filter, uses that format to decode raw touch notifications into TouchData
 * messages, and drops them while the format is still unknown. Setters fill only the fields passed
 * in and leave the rest null. Frequency requests retry at platform address 0 when the device
 * answers with an Invalid payload.
 */
using System;
using System.Threading.Tasks;
using Aldatro.DeviceInterface.Api.Payloads;
using Aldatro.DeviceInterface.Message;
using Aldatro.DeviceInterface.MessageLayer;
using Aldatro.DeviceInterface.Api.Gadget;
using Aldatro.Common.Model.Enums;
using TouchEvent = Aldatro.Common.Model.TouchEvent;

namespace Aldatro.DeviceInterface.Api.Device
{
    internal class ZForceDevice : Device, IZForceDevice
    {
        internal ZForceDevice(MessageLayer.MessageLayer messageLayer, DeviceDescriptor deviceDescriptor)
            : base(messageLayer, deviceDescriptor)
        {
        }

        /// <summary>
        ///Gets the touch format of the device. The intialization method assures that this value is always present.
        /// </summary>    
        public TouchFormatData TouchFormat { get; internal set; }

        public async Task SetEnableAsync(EnableOptions enableOption, int numSamples = 0)
        {
            // numSamples defaults to 0 and is passed through unchanged with the option.
            var enableData = new EnableData(enableOption, numSamples);
            // The response is awaited but not checked.
            await messageLayer.SendRequest<EnableData>(new Message<EnableData>(MessageType.Request, PayloadType.Enable, enableData,
                                                             DeviceDescriptor.Address)).ConfigureAwait(false);           
        }

        public async Task<EnableData> GetEnableAsync()
        {
            // An empty payload makes this a read of the current enable state.
            EnableData requestData = new EnableData();
            var response = await messageLayer.SendRequest<EnableData>(
                new Message<EnableData>(MessageType.Request, PayloadType.Enable, requestData,
                                     DeviceDescriptor.Address)).ConfigureAwait(false);
            return (EnableData)response.Payload;
        }

        public async Task SetOperationModeAsync(OperationModeData operationModeData)
        {
            await messageLayer.SendRequest<OperationModeData>(new Message<OperationModeData>(MessageType.Request, PayloadType.OperationMode,
                                                             operationModeData, DeviceDescriptor.Address)).ConfigureAwait(false);
       }

        public async Task<OperationModeData> GetOperationModeAsync()
        {
            var response =
                await messageLayer.SendRequest<OperationModeData>(new Message<OperationModeData>(MessageType.Request,
                                                            PayloadType.OperationMode, new OperationModeData(),
                                                            DeviceDescriptor.Address)).ConfigureAwait(false);
            return (OperationModeData)response.Payload;
        }

        /// <summary>
        /// Gets the touch format used by the device.
        /// </summary>
        public async Task<TouchFormatData> GetTouchFormatAsync()
        {
            var response =
                await
                    messageLayer.SendRequest<TouchFormatData>(new Message<TouchFormatData>(MessageType.Request, PayloadType.TouchFormat,
                                                                   new TouchFormatData(), DeviceDescriptor.Address)).ConfigureAwait(false);
            return (TouchFormatData)response.Payload;
        }

        public async Task<ResolutionData> GetResolutionAsync()
        {         
            var response = await messageLayer.SendRequest<ResolutionData>(
                    new Message<ResolutionData>(MessageType.Request, PayloadType.Resolution,
                                                                    new ResolutionData(), DeviceDescriptor.Address)).ConfigureAwait(false);
            // An Invalid response yields null instead of a cast that could fail.
            if (response.PayloadType == PayloadType.Invalid)
                return null;
            return (ResolutionData)response.Payload;
        }

        public async Task SetResolutionAsync(int? x = null, int? y = null, int? z = null)
        {
            // Axes left null stay unset in the payload; for example, SetResolutionAsync(x: 1920)
            // sends only X.
            ResolutionData resolutionData = new ResolutionData
            {
                X = x,
                Y = y,
                Z = z
            };

            await messageLayer.SendRequest<ResolutionData>(
                    new Message<ResolutionData>(MessageType.Request, PayloadType.Resolution,
                                                    resolutionData, DeviceDescriptor.Address)).ConfigureAwait(false);
        }

        /// <summary>
        /// Initialize the device
        /// </summary>
        protected override async Task OnInitAsync()
        {
            // Base hook first, then the format query; notifications that arrive before this await
            // completes are dropped, because TouchFormat is still null.
            await base.OnInitAsync();
            // Query for supported Touch format
            TouchFormat = await GetTouchFormatAsync();
        }


        protected override IMessage HandleNotification(IMessage message)
        {
            if (base.HandleNotification(message) == null)
                return null;    //Message was not handled, stop fo further checking

            // The converted message replaces the raw one, and a null result suppresses it
            // entirely.
            if (message.PayloadType == PayloadType.TouchNotifications)
                return ConvertTouchNotification(message);

            return message;
        }

        public async Task SetDiagnosticsSettingsAsync(int? fixedStrength = null,
                                                      DiagnosticsForceCalibration? forceCalibration = null,
                                                      bool? rawSignalFiltering = null,
                                                      int? calibrationStorageAreaInUse = null,
                                                      bool? signalMaximum = null)
        {
            // Every setting is nullable, and arguments left out stay null in the payload.
            DiagnosticsSettingsData requestData = new DiagnosticsSettingsData
            {
                FixedStrength = fixedStrength,
                ForceCalibration = forceCalibration,
                RawSignalFiltering = rawSignalFiltering,
                CalibrationStorageAreaInUse = calibrationStorageAreaInUse,
                SignalMaximum = signalMaximum
            };

            await
                messageLayer.SendRequest<DiagnosticsSettingsData>(new Message<DiagnosticsSettingsData>(MessageType.Request,
                                                                                  PayloadType.DiagnosticsSettings,
                                                                                  requestData, DeviceDescriptor.Address)).ConfigureAwait(false);
        }

        public async Task<DeviceConfigurationData> GetDeviceConfigurationAsync()
        {
            var response =
                await
                    messageLayer.SendRequest<DeviceConfigurationData>(new Message<DeviceConfigurationData>(
                        MessageType.Request, PayloadType.DeviceConfiguration, new DeviceConfigurationData(),
                        DeviceDescriptor.Address)).ConfigureAwait(false);
            return (DeviceConfigurationData)response.Payload;
        }

        public async Task SetDeviceConfigurationAsync(int? numberOfTrackedTouches = null,
                                                      int? trackingMinDistanceMove = null,
                                                      SubTouchActiveArea subTouchActiveArea = null,
                                                      int? referenceSignalConfig = null,
                                                      SizeRestriction sizeRestriction = null,
                                                      DetectionMode? detectionMode = null,
                                                      int? numberOfReportedTouches = null,
                                                      HidDisplaySize hidDisplaySize = null,
                                                      FloatingProtection floatingProtection = null)
        {
            // Only the passed arguments are set; the other fields keep their defaults of null.
            var createRequestPayload = new DeviceConfigurationData
            {
                NumberOfTrackedTouches = numberOfTrackedTouches,
                TrackingMinDistanceMove = trackingMinDistanceMove,
                SubTouchActiveArea = subTouchActiveArea,
                ReferenceSignalConfig = referenceSignalConfig,
                SizeRestriction = sizeRestriction,
                DetectionMode = detectionMode,
                NumberOfReportedTouches = numberOfReportedTouches,
                HidDisplaySize = hidDisplaySize,
                FloatingProtection = floatingProtection,
            };

            await
                messageLayer.SendRequest<DeviceConfigurationData>(new Message<DeviceConfigurationData>(MessageType.Request,
                                                                                  PayloadType.DeviceConfiguration,
                                                                                  createRequestPayload,
                                                                                  DeviceDescriptor.Address)).ConfigureAwait(false);            
        }

        /// <summary>
        /// Convert raw touch notification to a touch format specific notification.
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        private IMessage ConvertTouchNotification(IMessage message)
        {
            // Can always happen that we get touch notification before we've received TouchFormat
            // because they are received asynchronous.
            if (TouchFormat == null)
                return null;

            // Data holds one byte array per touch, with one byte per field in the order
            // TouchFormat lists them.
            RawTouchData rawTouchData = (RawTouchData)message.Payload;

            // One Touch slot per raw entry; the raw timestamp is kept unchanged.
            TouchData touchData = new TouchData
            {
                Touches = new Touch[rawTouchData.Data.Length],
                Timestamp = rawTouchData.Timestamp
            };
            // For each touch convert all fields to a Touch in given order
            for (int touchIndex = 0; touchIndex < rawTouchData.Data.Length; touchIndex++)
            {
                touchData.Touches[touchIndex] = new Touch();                
                // Indexes each touch's bytes by field position, so a touch array shorter than the
                // format's field list throws IndexOutOfRangeException.
                for (int fieldIndex = 0; fieldIndex < TouchFormat.TouchDataFields.Length; fieldIndex++)                
                {                    
                    var field = TouchFormat.TouchDataFields[fieldIndex];
                    byte value = rawTouchData.Data[touchIndex][fieldIndex];
                   
                    // Multi-byte values are built high byte first: Byte1 assigns and later bytes
                    // shift left by 8 and OR in. X bytes 0x01 then 0x02 give 1, then 1 << 8 | 2 =
                    // 258. This relies on the format listing Byte1 before Byte2 and Byte3.
                    switch (field)
                    {                       
                        case TouchBitKey.Id:
                            touchData.Touches[touchIndex].Id = value;
                            break;
                        case TouchBitKey.Event:
                            // The byte is cast straight to TouchEvent, with no check that the
                            // value is defined.
                            touchData.Touches[touchIndex].Event = (TouchEvent) value;
                            break;
                        // X
                        case TouchBitKey.LocXByte1:
                            touchData.Touches[touchIndex].X = value;
                            break;
                        case TouchBitKey.LocXByte2:
                            touchData.Touches[touchIndex].X <<= 8;
                            touchData.Touches[touchIndex].X |= value;
                            break;
                        case TouchBitKey.LocXByte3:
                            touchData.Touches[touchIndex].X <<= 8;
                            touchData.Touches[touchIndex].X |= value;
                            break;
                        // Y
                        case TouchBitKey.LocYByte1:
                            touchData.Touches[touchIndex].Y = value;
                            break;
                        case TouchBitKey.LocYByte2:
                            touchData.Touches[touchIndex].Y <<= 8;
                            touchData.Touches[touchIndex].Y |= value;
                            break;
                        case TouchBitKey.LocYByte3:
                            touchData.Touches[touchIndex].Y <<= 8;
                            touchData.Touches[touchIndex].Y |= value;
                            break;
                        // Z
                        case TouchBitKey.LocZByte1:
                            touchData.Touches[touchIndex].Z = value;
                            break;
                        case TouchBitKey.LocZByte2:
                            touchData.Touches[touchIndex].Z <<= 8;
                            touchData.Touches[touchIndex].Z |= value;
                            break;
                        case TouchBitKey.LocZByte3:
                            touchData.Touches[touchIndex].Z <<= 8;
                            touchData.Touches[touchIndex].Z |= value;
                            break;
                        // SizeX
                        case TouchBitKey.SizeXByte1:
                            touchData.Touches[touchIndex].SizeX = value;
                            break;
                        case TouchBitKey.SizeXByte2:
                            touchData.Touches[touchIndex].SizeX <<= 8;
                            touchData.Touches[touchIndex].SizeX |= value;
                            break;
                        case TouchBitKey.SizeXByte3:
                            touchData.Touches[touchIndex].SizeX <<= 8;
                            touchData.Touches[touchIndex].SizeX |= value;
                            break;
                        // SizeY
                        case TouchBitKey.SizeYByte1:
                            touchData.Touches[touchIndex].SizeY = value;
                            break;
                        case TouchBitKey.SizeYByte2:
                            touchData.Touches[touchIndex].SizeY <<= 8;
                            touchData.Touches[touchIndex].SizeY |= value;
                            break;
                        case TouchBitKey.SizeYByte3:
                            touchData.Touches[touchIndex].SizeY <<= 8;
                            touchData.Touches[touchIndex].SizeY |= value;
                            break;
                        // SizeZ
                        case TouchBitKey.SizeZByte1:
                            touchData.Touches[touchIndex].SizeZ = value;
                            break;
                        case TouchBitKey.SizeZByte2:
                            touchData.Touches[touchIndex].SizeZ <<= 8;
                            touchData.Touches[touchIndex].SizeZ |= value;
                            break;
                        case TouchBitKey.SizeZByte3:
                            touchData.Touches[touchIndex].SizeZ <<= 8;
                            touchData.Touches[touchIndex].SizeZ |= value;
                            break;                        
                        case TouchBitKey.Orientation:
                            // Dividing by 256 maps a byte into [0, 1): 0 gives 0, 128 gives 0.5
                            // and 255 gives about 0.996; Confidence and Pressure below scale the
                            // same way.
                            touchData.Touches[touchIndex].Orientation = value / 256.0f;
                            break;
                        case TouchBitKey.Confidence:
                            touchData.Touches[touchIndex].Confidence = value / 256.0f;
                            break;
                        case TouchBitKey.Pressure:
                            touchData.Touches[touchIndex].Pressure = value / 256.0f;
                            break;
                        default:                            
                            // Any field kind not handled above aborts the whole conversion with an
                            // exception thrown from notification handling.
                            throw new DeviceInterfaceException("Unrecognized touch data");
                           
                    }
                }
            }

            // Keeps the original message type, payload type and address, and replaces only the
            // payload with the decoded touches.
            return new Message<TouchData>(message.MessageType, message.PayloadType, touchData,  message.DeviceAddress);
           
        }


        #region Touch Settings

        public Task<TouchModeData> GetTouchModeAsync()
        {
            // An empty payload reads the settings; the matching setter below sends only the fields
            // passed.
            return RequestAsync(PayloadType.TouchMode, new TouchModeData());
        }

        public Task SetTouchModeAsync(TouchMode? touchMode = null, int? clickOnTouchTime = null, int? clickOnTouchRadius = null)
        {
            return RequestAsync(PayloadType.TouchMode,
                new TouchModeData { CurrentTouchMode = touchMode, ClickOnTouchTime = clickOnTouchTime, ClickOnTouchRadius = clickOnTouchRadius });
        }

        public Task<DoubleClickPreventionData> GetDoubleClickPreventionAsync()
        {
            return RequestAsync(PayloadType.DoubleClickPrevention, new DoubleClickPreventionData());
        }

        public Task SetDoubleClickPreventionAsync(bool? enabled = null, int? time = null, int? radius = null)
        {
            return RequestAsync(PayloadType.DoubleClickPrevention, new DoubleClickPreventionData { Enabled = enabled, Time = time, Radius = radius });
        }

        public Task<SnappingFilterData> GetSnappingFilterAsync()
        {
            return RequestAsync(PayloadType.SnappingFilter, new SnappingFilterData());
        }

        public Task SetSnappingFilterAsync(bool? enabled = null, SnappingDistance left = null, SnappingDistance right = null,
                                           SnappingDistance top = null, SnappingDistance bottom = null)
        {
            return RequestAsync(PayloadType.SnappingFilter,
                new SnappingFilterData { Enabled = enabled, Left = left, Right = right, Top = top, Bottom = bottom });
        }

        /// <summary>
        /// Sends the request and gives the payload of the response, or null when the response has another payload.
        /// </summary>
        private async Task<T> RequestAsync<T>(PayloadType payloadType, T payload) where T : class
        {
            // The cast with as yields null instead of throwing when the response carries a
            // different payload type.
            var response = await messageLayer.SendRequest<T>(new Message<T>(MessageType.Request, payloadType, payload,
                                                                             DeviceDescriptor.Address)).ConfigureAwait(false);
            return response.Payload as T;
        }

        #endregion

        #region Ultra Low Power

        public async Task<FrequencyData> GetFrequencyAsync()
        {
            // The first attempt targets this device's own address.
            var response =
                await
                    messageLayer.SendRequest<FrequencyData>(new Message<FrequencyData>(
                        MessageType.Request, PayloadType.Frequency, new FrequencyData(),
                        DeviceDescriptor.Address)).ConfigureAwait(false);

            // Try to send to default platform address if request is not valid on
            // the active slave
            if (response.PayloadType != PayloadType.Invalid)
                return (FrequencyData)response.Payload;

            // Retries at platform index 0 with a fresh empty payload when the device rejected the
            // request as Invalid.
            response =
                await
                    messageLayer.SendRequest<FrequencyData>(new Message<FrequencyData>(
                        MessageType.Request, PayloadType.Frequency, new FrequencyData(),
                        new DeviceAddress(DeviceType.Platform, 0))).ConfigureAwait(false);
            if (response.PayloadType != PayloadType.Invalid)
                return (FrequencyData)response.Payload;
                       
            // Null when both addresses answered Invalid.
            return null;
           
        }

        public async Task SetFrequencyAsync(int? finger = null, int? stylus = null, int? idle = null)
        {
            var frequencyData = new FrequencyData
            {
                Finger = finger,
                Stylus = stylus,
                Idle = idle
            };

            var response =
                await
                    messageLayer.SendRequest<FrequencyData>(new Message<FrequencyData>(
                        MessageType.Request, PayloadType.Frequency, frequencyData,
                        DeviceDescriptor.Address)).ConfigureAwait(false);

            // Try to send to default platform address if request is not valid on
            // the active slave
            if (response.PayloadType != PayloadType.Invalid)
                return;

            // The same payload object is sent again, and the fallback's response is not checked.
            await
                messageLayer.SendRequest<FrequencyData>(new Message<FrequencyData>(
                    MessageType.Request, PayloadType.Frequency, frequencyData,
                    new DeviceAddress(DeviceType.Platform, 0))).ConfigureAwait(false);
        }
                
        
        #endregion
    
    }
}
