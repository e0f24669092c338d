/*
 * Converts device-interface messages to and from a tree of tag-length-value nodes. On the way out,
 * MessageToTlv builds a Private-class node tagged with the message type. Its first child is a
 * two-byte device-address leaf and its second is one payload node, chosen by MessagePayloadToTlv
 * from the payload type and filled by per-payload builders or helper serializer classes. On the
 * way in, TlvToMessage reads the address from the first child, the payload from the second and an
 * optional timestamp from the third. It dispatches on the payload node's class and tag and wraps
 * the result together with the raw bytes. All members are static and keep no state between calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Aldatro.DeviceInterface.Api;
using Aldatro.DeviceInterface.Api.Device;
using Aldatro.DeviceInterface.Api.Payloads;
using Aldatro.DeviceInterface.Common;
using Aldatro.DeviceInterface.Message;
using Aldatro.DeviceInterface.Message.ErrorInformation;
using Aldatro.DeviceInterface.Message.ErrorThresholds;
using Aldatro.DeviceInterface.Serialization.Asn1.Serializers;
using Aldatro.DeviceInterface.Serialization.Asn1.Serializers.ErrorInformation;
using Aldatro.DeviceInterface.Serialization.Asn1.Serializers.ErrorNotifications;
using Aldatro.DeviceInterface.Serialization.Asn1.Serializers.ErrorThresholds;

using Version = Aldatro.DeviceInterface.Api.Version;
using ProtocolDeviceType = Aldatro.Common.ZForce.Communication.ZForceDeviceType;
using AsicType = Aldatro.Products.Configuration.Model.AsicType;

namespace Aldatro.DeviceInterface.Serialization.Asn1 {
    /// <summary>
    /// Static helpers in two mirror sets: *ToTlv(s) builders turn payload objects into child node
    /// lists, and TlvTo* parsers read those lists back. Builders emit a fixed order. The parsers
    /// that loop over children match them by tag in any order and skip tags they do not know.
    /// </summary>
    internal static class Asn1SerializerHelper {
        /// <summary>
        /// The message type's numeric value becomes the tag directly, so MessageType values and
        /// wire tags must stay identical; TlvIdentifierToMessageType casts the tag back the same
        /// way.
        /// </summary>
        public static TlvIdentifier MessageTypeToTlvIdentifier(MessageType messageType) {
            return new TlvIdentifier(Class.Private, (int) messageType);
        }

        /// <summary>
        /// Rejects any class other than Private, because MessageToTlv writes the top-level node in
        /// that class. The tag is then cast without a range check, so an unknown tag yields an
        /// unnamed MessageType value rather than an error.
        /// </summary>
        public static MessageType TlvIdentifierToMessageType(TlvIdentifier identifier) {
            if (identifier.Class != Class.Private) {
                throw new DeviceInterfaceException("Message type expects Private class");
            }

            return (MessageType) identifier.Tag;
        }

        /// <summary>
        /// A plain cast of the tag with no class check and no range check. Unlike the message-type
        /// conversion, nothing here rejects a tag that has no PayloadType member.
        /// </summary>
        public static PayloadType TlvIdentifierToPayloadType(TlvIdentifier identifier) {
            return (PayloadType)identifier.Tag;
        }

        /// <summary>
        /// The device address goes first and the payload second. TlvToMessage reads them by
        /// position (children[0] and children[1]), so this order must not change. No timestamp node
        /// is written, although the decoder accepts one as a third child.
        /// </summary>
        public static Tlv MessageToTlv(IMessage message) {
            // Application class, tag 0, third argument false: this is the exact identifier
            // DeserializeDeviceAddress compares against, so a change here must be mirrored there.
            TlvIdentifier identifer = new TlvIdentifier(Class.Application, 0, false);
            byte[] data = SerializeDeviceAddress(message.DeviceAddress);
            Tlv deviceAddress = new Tlv(identifer, data);
            Tlv payload = MessagePayloadToTlv(message);
            
            // The top-level node uses the message-type identifier and holds exactly two children.
            Tlv fullMessage = new Tlv(MessageTypeToTlvIdentifier(message.MessageType), new List<Tlv> { deviceAddress, payload });

            return fullMessage;
        }

        /// <summary>
        /// Maps each payload type to a fixed class and tag plus a builder for the children. Most
        /// cases use Application class with a ProtocolApplicationTag; touch and gesture
        /// notifications use Context class with a ProtocolNotificationContextTag, matching the two
        /// branches of TlvToMessage. Each cast on message.Payload assumes the payload object
        /// matches its PayloadType; a payload of another type makes the cast throw
        /// InvalidCastException.
        /// </summary>
        public static Tlv MessagePayloadToTlv(IMessage message) {
            switch(message.PayloadType) {
                case PayloadType.Frequency: {
                    // Frequency payloads are built entirely by the Frequency serializer class, and
                    // TlvToMessage decodes them with its Deserialize counterpart.
                    TlvIdentifier tlvIdentifer = new TlvIdentifier(Class.Application, (int) ProtocolApplicationTag.Frequency);
                    IEnumerable<Tlv> data = Frequency.Serialize((FrequencyData) message.Payload);
                    return new Tlv(tlvIdentifer, data);
                }
                case PayloadType.OpenShort: {
                    TlvIdentifier tlvIdentifer = new TlvIdentifier(Class.Application, (int)ProtocolApplicationTag.OpenShort);
                    // A null payload is accepted here because OpenShortDataToTlvs turns it into an
                    // empty child list.
                    return new Tlv(tlvIdentifer, OpenShortDataToTlvs((OpenShortInformationData) message.Payload));
                }
                case PayloadType.OperationMode: {
                    TlvIdentifier tlvIdentifier = new TlvIdentifier(Class.Application, (int) ProtocolApplicationTag.OperationMode);
                    // Each entry of the operation-mode map becomes one boolean leaf tagged with
                    // the mode's numeric value.
                    return new Tlv(tlvIdentifier, OperationModeDataToTlvs((OperationModeData) message.Payload));
                }
                case PayloadType.Enable: {
                    TlvIdentifier tlvIdentifer = new TlvIdentifier(Class.Application, (int) ProtocolApplicationTag.Enable);
                    // EnableDataToTlvs writes at most one child, and none when no option is set.
                    return new Tlv(tlvIdentifer, EnableDataToTlvs((EnableData) message.Payload));
                }
                case PayloadType.DeviceCount: {
                    TlvIdentifier tlvIdentifier = new TlvIdentifier(Class.Application, (int) ProtocolApplicationTag.DeviceCount);
                    // Only the counts that have a value become children.
                    return new Tlv(tlvIdentifier, DeviceCountDataToTlvs((DeviceCountData) message.Payload));
                }
                case PayloadType.Lighting: {
                    TlvIdentifier tlvIdentifier = new TlvIdentifier(Class.Application, (int) ProtocolApplicationTag.Lighting);
                    return new Tlv(tlvIdentifier, LightingDataToTlvs((LightingData) message.Payload));
                    }
                case PayloadType.DeviceInformation: {
                    TlvIdentifier tlvIdentifier = new TlvIdentifier(Class.Application, (int) ProtocolApplicationTag.DeviceInformation);
                    // Only the platform and device sections are written; storage information is
                    // read by TlvToDeviceInformation but never produced on this side.
                    return new Tlv(tlvIdentifier, DeviceInformationToTlvs((DeviceInformationData) message.Payload));
                }
                case PayloadType.TouchFormat: {
                    TlvIdentifier tlvIdentifier = new TlvIdentifier(Class.Application, (int)ProtocolApplicationTag.TouchFormat);
                    // Produces a single four-byte flag leaf from the selected touch fields; see
                    // TouchFormatDataToTlv for the bit layout.
                    return new Tlv(tlvIdentifier, TouchFormatDataToTlv((TouchFormatData) message.Payload));
                }
                case PayloadType.Resolution: {
                    TlvIdentifier tlvIdentifier = new TlvIdentifier(Class.Application, (int)ProtocolApplicationTag.Resolution);
                    return new Tlv(tlvIdentifier, ResolutionDataToTlv((ResolutionData) message.Payload));
                }
                case PayloadType.SignalsLayout: {
                    TlvIdentifier tlvIdentifer = new TlvIdentifier(Class.Application, (int) ProtocolApplicationTag.SignalsLayout);
                    // The payload is cast to Vector here, while TlvToMessage wraps the decoded
                    // Vector in a new SignalsLayout, so the outbound and inbound payload objects
                    // differ in type. A null payload gives an empty container.
                    return new Tlv(tlvIdentifer, VectorToTlv((Vector) message.Payload));
                }
                case PayloadType.StorageOperation: {
                    TlvIdentifier tlvIdentifer = new TlvIdentifier(Class.Application, (int) ProtocolApplicationTag.StorageOperation);
                    return new Tlv(tlvIdentifer, StorageOperationDataToTlvs((StorageOperationData) message.Payload));
                }
                case PayloadType.DiagnosticsSettings: {
                    TlvIdentifier tlvIdentifer = new TlvIdentifier(Class.Application, (int) ProtocolApplicationTag.DiagnosticsSettings);
                    return new Tlv(tlvIdentifer, DiagnosticsSettingsDataToTlvs((DiagnosticsSettingsData) message.Payload));
                }
                case PayloadType.ErrorInformation: {
                    TlvIdentifier tlvIdentifier = new TlvIdentifier(Class.Application, (int) ProtocolApplicationTag.ErrorInformation);
                    ErrorInformationData payload = (ErrorInformationData) message.Payload;
                    // A null error-information payload is sent as an empty container instead of
                    // reaching ErrorInformation.Serialize. This is the only case in the switch
                    // that tests the payload for null inline.
                    return new Tlv(tlvIdentifier, payload == null ? new List<Tlv>() : ErrorInformation.Serialize(payload));
                }
                case PayloadType.StatusNotification: {
                    TlvIdentifier tlvIdentifier = new TlvIdentifier(Class.Application, (int) ProtocolApplicationTag.StatusNotification);
                    return new Tlv(tlvIdentifier, StatusNotificationToTlvs((StatusNotification) message.Payload));
                }
                case PayloadType.Ack:
                    // An acknowledgement carries no data: an empty child list under the Ack tag,
                    // which TlvToMessage maps back to a null payload.
                    return new Tlv(new TlvIdentifier(Class.Application, (int) ProtocolApplicationTag.Ack), new List<Tlv>());
                case PayloadType.ErrorLog: {
                    TlvIdentifier tlvIdentifier = new TlvIdentifier(Class.Application, (int) ProtocolApplicationTag.ErrorLog, false);
                    // The error-log value is a boxed int, written as a single integer leaf rather
                    // than a container; TlvToMessage reads it back with Tlv.DeserializeInt. A null
                    // or non-int payload fails at the unboxing cast.
                    return new Tlv(tlvIdentifier, Tlv.SerializeInt((int)message.Payload));
                }
                case PayloadType.ErrorThresholds: {
                    TlvIdentifier tlvIdentifer = new TlvIdentifier(Class.Application, (int) ProtocolApplicationTag.ErrorThresholds);
                    IEnumerable<Tlv> data = ErrorThresholds.Serialize((ErrorThresholdsData) message.Payload);
                    return new Tlv(tlvIdentifer, data);
                }
                case PayloadType.TouchNotifications: {
                    // These tags come from ProtocolNotificationContextTag, the same enum that
                    // supplies the TimeStamp tag checked on decode.
                    TlvIdentifier tlvIdentifer = new TlvIdentifier(Class.Context, (int) ProtocolNotificationContextTag.TouchNotifications);
                    // Encodes from TouchData, whereas the decoder produces RawTouchData holding
                    // each touch's bytes unparsed.
                    return new Tlv(tlvIdentifer, TouchDataToTlv((TouchData) message.Payload));
                }
                case PayloadType.GestureNotifications: {
                    TlvIdentifier tlvIdentifer = new TlvIdentifier(Class.Context, (int) ProtocolNotificationContextTag.GestureNotifications);
                    return new Tlv(tlvIdentifer, GestureDataToTlv((GesturesData) message.Payload));
                }
                case PayloadType.AirSignals: {
                    TlvIdentifier tlvIdentifer = new TlvIdentifier(Class.Application, (int) ProtocolApplicationTag.AirSignals);
                    // Air signals use the same vector layout as the signals layout, and both
                    // decode through TlvToVector.
                    return new Tlv(tlvIdentifer, VectorToTlv((Vector) message.Payload));
                }
                case PayloadType.CoreSignals: {
                    TlvIdentifier tlvIdentifer = new TlvIdentifier(Class.Application, (int)ProtocolApplicationTag.CoreSignals);
                    CoreSignalsData payload = (CoreSignalsData)message.Payload;
                    // Core signals and LED levels share CoreSignalsToTlv and differ only in tag.
                    // payload.RawData must be non-null because its Axes are enumerated.
                    return new Tlv(tlvIdentifer, CoreSignalsToTlv(payload.RawData));
                }
                case PayloadType.LedLevels: {
                    TlvIdentifier tlvIdentifer = new TlvIdentifier(Class.Application, (int)ProtocolApplicationTag.LedLevels);
                    LedLevelsData payload = (LedLevelsData)message.Payload;
                    return new Tlv(tlvIdentifer, CoreSignalsToTlv(payload.RawData));
                }
                case PayloadType.DeviceConfiguration: {
                    TlvIdentifier tlvIdentifier = new TlvIdentifier(Class.Application, (int) ProtocolApplicationTag.DeviceConfiguration);
                    return new Tlv(tlvIdentifier, DeviceConfigurationDataToTlvs((DeviceConfigurationData) message.Payload));
                }
                case PayloadType.TouchMode:
                    // The four device-set payloads (touch mode, double-click prevention, snapping
                    // filter and I2C address) are built and parsed entirely by DeviceSetData; only
                    // the tag is chosen here.
                    return new Tlv(new TlvIdentifier(Class.Application, (int) ProtocolApplicationTag.TouchMode), DeviceSetData.Serialize((TouchModeData) message.Payload));
                case PayloadType.DoubleClickPrevention:
                    return new Tlv(new TlvIdentifier(Class.Application, (int) ProtocolApplicationTag.DoubleClickPrevention), DeviceSetData.Serialize((DoubleClickPreventionData) message.Payload));
                case PayloadType.SnappingFilter:
                    return new Tlv(new TlvIdentifier(Class.Application, (int) ProtocolApplicationTag.SnappingFilter), DeviceSetData.Serialize((SnappingFilterData) message.Payload));
                case PayloadType.I2CAddress:
                    return new Tlv(new TlvIdentifier(Class.Application, (int) ProtocolApplicationTag.I2CAddress), DeviceSetData.Serialize((I2CAddressData) message.Payload));
                default:
                    // Payload types without a case here, including BootCompleteNotification and
                    // NotSupported, which the decoder can produce, cannot be sent and throw.
                    throw new ArgumentOutOfRangeException("PayloadType", message.PayloadType, null);
            }
        }

        /// <summary>
        /// rawData is not parsed. It is stored in every returned message, including the
        /// NotSupported fallback, so callers keep the original bytes.
        /// </summary>
        public static IMessage TlvToMessage(Tlv topLevelTlv, byte[] rawData) {
            // The children are materialised once so they can be indexed. children[0] is read
            // before the count check below, so the top-level node must have at least one child or
            // the list indexer throws.
            List<Tlv> children = topLevelTlv.Children.ToList();
            DeviceAddress deviceAddress = DeserializeDeviceAddress(children[0]);
            // Throws for a non-Private top-level class before the payload is looked at.
            MessageType messageType = TlvIdentifierToMessageType(topLevelTlv.Identifier);

            // A message with only an address and no payload node is still returned, typed as
            // NotSupported with a null payload, rather than rejected.
            if (children.Count < 2) {
                return new Message<object>(messageType, PayloadType.NotSupported, null, deviceAddress, rawData);
            }

            // A third child is only a candidate timestamp. The touch, gesture, core-signal and
            // LED-level parsers check its tag before using it, and the other payloads ignore it.
            // Children after the third are never read.
            Tlv timestampTlv = children.Count >= 3 ? children[2] : null;
            Tlv payloadTlv = children[1];

            // Application-class payloads are dispatched on their tag. The numeric tag is cast to
            // ProtocolApplicationTag without validation, and values with no case fall to the
            // default throw below.
            if (payloadTlv.Identifier.Class == Class.Application) {
                ProtocolApplicationTag applicationTag = (ProtocolApplicationTag) payloadTlv.Identifier.Tag;
                switch (applicationTag) {
                    case ProtocolApplicationTag.OperationMode: {
                        // Operation modes are parsed from the child list directly rather than from
                        // the payload node.
                        OperationModeData payload = TlvToOperationModeData(payloadTlv.Children);
                        return new Message<OperationModeData>(messageType, PayloadType.OperationMode, payload, deviceAddress, rawData);
                    }
                    case ProtocolApplicationTag.Enable: {
                        EnableData payload = TlvToEnableData(payloadTlv);
                        return new Message<EnableData>(messageType, PayloadType.Enable, payload, deviceAddress, rawData);
                    }
                    case ProtocolApplicationTag.DeviceCount: {
                        DeviceCountData payload = TlvToDeviceCountData(payloadTlv);
                        return new Message<DeviceCountData>(messageType, PayloadType.DeviceCount, payload, deviceAddress, rawData);
                    }
                    case ProtocolApplicationTag.CoreSignals: {
                        // Core signals and LED levels decode identically; only the wrapper type
                        // and PayloadType differ, mirroring the shared CoreSignalsToTlv on the
                        // encode side.
                        RawData payload = TlvToCoreRawSignalsData(payloadTlv, timestampTlv);
                        return new Message<CoreSignalsData>(messageType, PayloadType.CoreSignals, new CoreSignalsData { RawData = payload }, deviceAddress, rawData);
                    }
                    case ProtocolApplicationTag.LedLevels: {
                        RawData payload = TlvToCoreRawSignalsData(payloadTlv, timestampTlv);
                        return new Message<LedLevelsData>(messageType, PayloadType.LedLevels, new LedLevelsData { RawData = payload }, deviceAddress, rawData);
                    }
                    case ProtocolApplicationTag.DeviceInformation: {
                        DeviceInformationData payload = TlvToDeviceInformation(payloadTlv);
                        return new Message<DeviceInformationData>(messageType, PayloadType.DeviceInformation, payload, deviceAddress, rawData);
                    }
                    case ProtocolApplicationTag.StorageOperation: {
                        StorageOperationData payload = TlvToStorageOperation(payloadTlv);
                        return new Message<StorageOperationData>(messageType, PayloadType.StorageOperation, payload, deviceAddress, rawData);
                    }
                    case ProtocolApplicationTag.StatusNotification: {
                        StatusNotification payload = TlvToStatusNotification(payloadTlv);
                        return new Message<StatusNotification>(messageType, PayloadType.StatusNotification, payload, deviceAddress, rawData);
                    }
                    case ProtocolApplicationTag.AirSignals: {
                        Vector payload = TlvToVector(payloadTlv);
                        return new Message<Vector>(messageType, PayloadType.AirSignals, payload, deviceAddress, rawData);
                    }
                    case ProtocolApplicationTag.SignalsLayout: {
                        // Same vector parsing as air signals, wrapped in a SignalsLayout object.
                        SignalsLayout payload = new SignalsLayout(TlvToVector(payloadTlv));
                        return new Message<SignalsLayout>(messageType, PayloadType.SignalsLayout, payload, deviceAddress, rawData);
                    }
                    case ProtocolApplicationTag.DiagnosticsSettings:
                        // Settings absent from the message stay null in the returned
                        // DiagnosticsSettingsData.
                        return new Message<DiagnosticsSettingsData>(messageType, PayloadType.DiagnosticsSettings, TlvToDiagnosticsSettingsData(payloadTlv), deviceAddress, rawData);
                    case ProtocolApplicationTag.TouchFormat: {
                        TouchFormatData payload = TlvToTouchFormatData(payloadTlv);
                        return new Message<TouchFormatData>(messageType, PayloadType.TouchFormat, payload, deviceAddress, rawData);
                    }
                    case ProtocolApplicationTag.Resolution: {
                        ResolutionData payload = TlvToResolutionData(payloadTlv);
                        return new Message<ResolutionData>(messageType, PayloadType.Resolution, payload, deviceAddress, rawData);
                    }
                    case ProtocolApplicationTag.Lighting:
                        return new Message<LightingData>(messageType, PayloadType.Lighting, TlvToLightingData(payloadTlv), deviceAddress, rawData);
                    case ProtocolApplicationTag.Ack:
                        // The Ack node's content is not read; the payload is null, as on the
                        // encode side.
                        return new Message<object>(messageType, PayloadType.Ack, null, deviceAddress, rawData);
                    case ProtocolApplicationTag.BootCompleteNotification:
                        // The content of a boot-complete node is ignored and an empty
                        // BootCompleteData is returned.
                        return new Message<BootCompleteData>(messageType, PayloadType.BootCompleteNotification, new BootCompleteData(), deviceAddress, rawData);
                    case ProtocolApplicationTag.ErrorInformation: {
                        ErrorInformationData payload = ErrorInformation.Deserialize(payloadTlv);
                        return new Message<ErrorInformationData>(messageType, PayloadType.ErrorInformation, payload, deviceAddress, rawData);
                    }
                    case ProtocolApplicationTag.ErrorLog:
                        // The error log is returned as a boxed int inside a Message<object>,
                        // matching the int unboxed by MessagePayloadToTlv.
                        return new Message<object>(messageType, PayloadType.ErrorLog, Tlv.DeserializeInt(payloadTlv.PrimitiveData), deviceAddress, rawData);
                    case ProtocolApplicationTag.OpenShort: {
                        OpenShortInformationData payload = TlvToOpenShortData(payloadTlv);
                        // Open-short data is wrapped as Message<object> rather than a typed
                        // message, so consumers must cast the payload themselves.
                        return new Message<object>(messageType, PayloadType.OpenShort, payload, deviceAddress, rawData);
                    }
                    case ProtocolApplicationTag.Frequency: {
                        FrequencyData payload = Frequency.Deserialize(payloadTlv);
                        return new Message<FrequencyData>(messageType, PayloadType.Frequency, payload, deviceAddress, rawData);
                    }
                    case ProtocolApplicationTag.ErrorThresholds: {
                        ErrorThresholdsData payload = ErrorThresholds.Deserialize(payloadTlv);
                        return new Message<ErrorThresholdsData>(messageType, PayloadType.ErrorThresholds, payload, deviceAddress, rawData);
                    }
                    case ProtocolApplicationTag.DeviceConfiguration: {
                        DeviceConfigurationData payload = TlvToDeviceConfigurationData(payloadTlv);
                        return new Message<DeviceConfigurationData>(messageType, PayloadType.DeviceConfiguration, payload, deviceAddress, rawData);
                    }
                    case ProtocolApplicationTag.TouchMode:
                        // The device-set payloads are decoded by DeviceSetData, the same class
                        // that encodes them.
                        return new Message<TouchModeData>(messageType, PayloadType.TouchMode, DeviceSetData.DeserializeTouchMode(payloadTlv), deviceAddress, rawData);
                    case ProtocolApplicationTag.DoubleClickPrevention:
                        return new Message<DoubleClickPreventionData>(messageType, PayloadType.DoubleClickPrevention, DeviceSetData.DeserializeDoubleClickPrevention(payloadTlv), deviceAddress, rawData);
                    case ProtocolApplicationTag.SnappingFilter:
                        return new Message<SnappingFilterData>(messageType, PayloadType.SnappingFilter, DeviceSetData.DeserializeSnappingFilter(payloadTlv), deviceAddress, rawData);
                    case ProtocolApplicationTag.I2CAddress:
                        return new Message<I2CAddressData>(messageType, PayloadType.I2CAddress, DeviceSetData.DeserializeI2CAddress(payloadTlv), deviceAddress, rawData);
                    default:
                        // The exception text contains the enum's formatted value, which for an
                        // unnamed tag is just the number.
                        throw new DeviceInterfaceException(string.Format("Got unknown application tag: {0}", applicationTag));
                }
            }

            // Context-class payloads are the streaming notifications, which alone may use the
            // timestamp child.
            if (payloadTlv.Identifier.Class == Class.Context) {
                ProtocolNotificationContextTag contextTag = (ProtocolNotificationContextTag) payloadTlv.Identifier.Tag;
                switch (contextTag) {
                    case ProtocolNotificationContextTag.TouchNotifications: {
                        RawTouchData payload = TlvToTouchData(payloadTlv, timestampTlv);
                        return new Message<RawTouchData>(messageType, PayloadType.TouchNotifications, payload, deviceAddress, rawData);
                    }
                    case ProtocolNotificationContextTag.AirMaximum:
                        // Air-maximum notifications are recognised but not decoded; receiving one
                        // throws.
                        throw new DeviceInterfaceException("Air maximum decoding not encoded");
                    case ProtocolNotificationContextTag.GestureNotifications: {
                        GesturesData payload = TlvToGestureData(payloadTlv, timestampTlv);
                        return new Message<GesturesData>(messageType, PayloadType.GestureNotifications, payload, deviceAddress, rawData);
                    }
                    default:
                        throw new DeviceInterfaceException(string.Format("Got unknown context atg: {0}", contextTag));
                }
            }

            // Reached for any payload class other than Application or Context.
            throw new DeviceInterfaceException(string.Format("Got unknown payload tag: {0}", payloadTlv.Identifier.Tag));
        }

        /// <summary>
        /// Byte 0 is the device type converted to the protocol's enumeration, byte 1 is the index;
        /// both are cast to byte, so the index must fit in 0..255. Example: index 3 gives {
        /// protocolType, 3 }.
        /// </summary>
        public static byte[] SerializeDeviceAddress(DeviceAddress deviceAddress) {
            return new[] { (byte) DeviceTypeConverter.ToProtocolDeviceType(deviceAddress.DeviceType), (byte) deviceAddress.Index };
        }

        /// <summary>
        /// Validates before reading: the identifier must equal Application/0/false exactly and the
        /// primitive data must be exactly two bytes, otherwise DeviceInterfaceException is thrown.
        /// The two bytes are then mapped back through DeviceTypeConverter, the inverse of
        /// SerializeDeviceAddress.
        /// </summary>
        public static DeviceAddress DeserializeDeviceAddress(Tlv addressTlv) {
            if (!addressTlv.Identifier.Equals((object) new TlvIdentifier(Class.Application, 0, false))) {
                throw new DeviceInterfaceException("Excepted tlv was not an address tlv");
            }

            if (addressTlv.PrimitiveData.Length != 2) {
                throw new DeviceInterfaceException("Device address should be two bytes primtive data");
            }

            return new DeviceAddress(DeviceTypeConverter.ToNdiDeviceType((ProtocolDeviceType) addressTlv.PrimitiveData[0]), addressTlv.PrimitiveData[1]);
        }

        /// <summary>
        /// Writes one leaf tagged with the chosen option's numeric value, so EnableOptions values
        /// must equal the ProtocolEnableContextTag values that TlvToEnableData switches on. Only
        /// Enable may carry data, the sample count; Disable, Reset, or Enable without a count send
        /// zero bytes. Example: Enable with NumSamples 10 gives one leaf tagged Enable holding
        /// SerializeInt(10).
        /// </summary>
        private static IEnumerable<Tlv> EnableDataToTlvs(EnableData enableData) {
            // No option set means an Enable node with no children at all.
            if (enableData.EnableOption == null) {
                return new List<Tlv>();
            }

            TlvIdentifier tlvIdentifier = new TlvIdentifier(Class.Context, (int) enableData.EnableOption.Value, false);
            byte[] data = new byte[0];
            if (enableData.EnableOption == EnableOptions.Enable) {
                if (enableData.NumSamples != null) {
                    data = Tlv.SerializeInt(enableData.NumSamples.Value);
                }
            }

            return new List<Tlv> { new Tlv(tlvIdentifier, data) };
        }

        /// <summary>
        /// Each count is optional and only present ones are written, each as an integer leaf under
        /// its own context tag in a fixed order; TlvToDeviceCountData accepts them in any order.
        /// </summary>
        private static IEnumerable<Tlv> DeviceCountDataToTlvs(DeviceCountData deviceCountData) {
            List<Tlv> data = new List<Tlv>();
            if (deviceCountData.NumDevices != null) {
                data.Add(CreateIntegerContextTlv((int) ProtocolDeviceCountContextTag.NumDevices, deviceCountData.NumDevices.Value));
            }
            if (deviceCountData.NumCoreDevices != null) {
                data.Add(CreateIntegerContextTlv((int) ProtocolDeviceCountContextTag.NumCoreDevices, deviceCountData.NumCoreDevices.Value));
            }
            if (deviceCountData.NumAirDevices != null) {
                data.Add(CreateIntegerContextTlv((int) ProtocolDeviceCountContextTag.NumAirDevices, deviceCountData.NumAirDevices.Value));
            }
            if (deviceCountData.NumPlusDevices != null) {
                data.Add(CreateIntegerContextTlv((int) ProtocolDeviceCountContextTag.NumPlusDevices, deviceCountData.NumPlusDevices.Value));
            }
            if (deviceCountData.NumLightingDevices != null) {
                data.Add(CreateIntegerContextTlv((int)ProtocolDeviceCountContextTag.NumLightingDevices, deviceCountData.NumLightingDevices.Value));
            }

            return data;
        }

        /// <summary>
        /// Writes three children in this order: the data type, a Shape container with one DataShape
        /// integer per dimension, and the packed element bytes. The order matters on decode,
        /// because TlvToVector unpacks Data using whatever DataType it has seen so far. A null
        /// vector yields no children.
        /// </summary>
        private static IEnumerable<Tlv> VectorToTlv(Vector vector) {
            List<Tlv> signalsLayoutTlvs = new List<Tlv>();
            if (vector == null) {
                return signalsLayoutTlvs;
            }

            Tlv dataTypeTlv = CreateIntegerContextTlv((int) ProtocolVectorContextTag.DataType, (int) vector.DataType);
            signalsLayoutTlvs.Add(dataTypeTlv);

            // Example: shape [4, 3] becomes a Shape container holding two DataShape leaves, 4 then
            // 3.
            List<Tlv> dataShapesTlvs = vector.Shape.Select(shape => CreateIntegerContextTlv((int)ProtocolVectorContextTag.DataShape, shape)).ToList();
            Tlv shapeTlv = new Tlv(new TlvIdentifier(Class.Context, (int)ProtocolVectorContextTag.Shape), dataShapesTlvs);
            signalsLayoutTlvs.Add(shapeTlv);

            // The element width comes from the data type through ConvertToResolution, e.g. int12
            // packs at 12 bits; a data type with no width case throws ArgumentOutOfRangeException
            // there.
            byte[] dataBytes = Converters.IntegralDataToBytes(ConvertToResolution(vector.DataType), vector.Data);
            signalsLayoutTlvs.Add(new Tlv(new TlvIdentifier(Class.Context, (int) ProtocolVectorContextTag.Data, false), dataBytes));
            
            return signalsLayoutTlvs;
        }

        /// <summary>
        /// Sets one bit per selected TouchBitKey in a 23-bit array and packs it into bytes. Each
        /// byte is reversed so key 0 lands in the top bit of the first flag byte, and a zero byte
        /// is prepended. Example: keys {0, 9} give flag bytes 0x01, 0x02, 0x00, reversed to 0x80,
        /// 0x40, 0x00, sent as 00 80 40 00. A null field list sends no descriptor.
        /// </summary>
        private static IEnumerable<Tlv> TouchFormatDataToTlv(TouchFormatData touchFormatData) {
            List<Tlv> descriptorTlvs = new List<Tlv>();
            if (touchFormatData.TouchDataFields == null) {
                return descriptorTlvs;
            }

            // Keys must be below 23; BitArray.Set throws ArgumentOutOfRangeException for a larger
            // index.
            BitArray tlvBits = new BitArray(23);
            foreach (TouchBitKey key in touchFormatData.TouchDataFields) {
                int enumKey = (int) key;
                tlvBits.Set(enumKey, true);
            }

            // 23 bits round up to three bytes. BitArray.CopyTo fills each byte least-significant
            // bit first, which the per-byte reversal then turns around.
            List<byte> list = BitArrayToByteArray(tlvBits);
            for (int i = 0; i < list.Count; i++) {
                list[i] = ReverseBits(list[i]);
            }
            
            // The leading zero byte goes in front of the flags, giving a four-byte leaf.
            list.Insert(0, 0);

            // Application tag 1 leaf. On decode, TlvToTouchFormatData accepts only a first child
            // whose tag equals ProtocolTouchFormatAttributesTag.Attributes.
            Tlv touchDescriptor = new Tlv(new TlvIdentifier(Class.Application, 1, false), list.ToArray());
            descriptorTlvs.Add(touchDescriptor);

            return descriptorTlvs;
        }

        /// <summary>
        /// Writes only the axes that have a value, each as an integer leaf; a ResolutionData with
        /// no values gives an empty container.
        /// </summary>
        private static IEnumerable<Tlv> ResolutionDataToTlv(ResolutionData resolutionData) {
            List<Tlv> resolutionTlvs = new List<Tlv>();

            if (resolutionData.X != null) {
                resolutionTlvs.Add(CreateIntegerContextTlv((int) ProtocolResolutionContextTag.ResX, resolutionData.X.Value));
            }
            if (resolutionData.Y != null) {
                resolutionTlvs.Add(CreateIntegerContextTlv((int)ProtocolResolutionContextTag.ResY, resolutionData.Y.Value));
            }
            if (resolutionData.Z != null) {
                resolutionTlvs.Add(CreateIntegerContextTlv((int)ProtocolResolutionContextTag.ResZ, resolutionData.Z.Value));
            }

            return resolutionTlvs;
        }

        /// <summary>
        /// Packs each touch into six bytes, in the order Id, Event, X, Y, SizeX, SizeY, under
        /// Application tag 2. Convert.ToByte throws OverflowException for values outside 0..255, so
        /// coordinates and sizes must already fit in one byte. Example: Id 1, Event 0, X 120, Y 45,
        /// SizeX 10, SizeY 12 gives 01 00 78 2D 0A 0C.
        /// </summary>
        private static IEnumerable<Tlv> TouchDataToTlv(TouchData touchData) {
            List<Tlv> touches = new List<Tlv>();
            
            foreach (var d in touchData.Touches) {
                byte[] data = new byte[6];
                data[0] = Convert.ToByte(d.Id);
                data[1] = Convert.ToByte(d.Event);
                data[2] = Convert.ToByte(d.X);
                data[3] = Convert.ToByte(d.Y);
                data[4] = Convert.ToByte(d.SizeX);
                data[5] = Convert.ToByte(d.SizeY);

                var touch = new Tlv(new TlvIdentifier(Class.Application, 2, false), data);
                
                touches.Add(touch);
            }

            return touches;
        }

        /// <summary>
        /// Each gesture becomes an Application tag 4 container of nine integer leaves in a fixed
        /// order. TlvToGestureData matches them by tag, so decoding depends on the tags rather than
        /// the order.
        /// </summary>
        private static IEnumerable<Tlv> GestureDataToTlv(GesturesData gesturesData) {
            List<Tlv> gestures = new List<Tlv>();

            foreach (var gesture in gesturesData.Gestures) {
                List<Tlv> g = new List<Tlv> {
                    CreateIntegerContextTlv((int)ProtocolGestureContextTag.Status, (int)gesture.Status),
                    CreateIntegerContextTlv((int)ProtocolGestureContextTag.Id, gesture.Id),
                    CreateIntegerContextTlv((int)ProtocolGestureContextTag.Type, (int)gesture.Type),
                    CreateIntegerContextTlv((int)ProtocolGestureContextTag.OriginX, gesture.OriginX),
                    CreateIntegerContextTlv((int)ProtocolGestureContextTag.OriginY, gesture.OriginY),
                    CreateIntegerContextTlv((int)ProtocolGestureContextTag.SizeX, gesture.SizeX),
                    CreateIntegerContextTlv((int)ProtocolGestureContextTag.SizeY, gesture.SizeY),
                    CreateIntegerContextTlv((int)ProtocolGestureContextTag.DeltaX, gesture.DeltaX),
                    CreateIntegerContextTlv((int)ProtocolGestureContextTag.DeltaY, gesture.DeltaY)
                };

                var currentGesture = new Tlv(new TlvIdentifier(Class.Application, 4), g);
                gestures.Add(currentGesture);
            }
            return gestures;
        }

        /// <summary>
        /// Writes up to two sections, platform and device, each only if present. Inside a present
        /// section every field is written, so the version objects and per-axis arrays must be
        /// non-null or the property access or Select fails.
        /// </summary>
        private static IEnumerable<Tlv> DeviceInformationToTlvs(DeviceInformationData deviceInformation) {
            List<Tlv> informationTlvs = new List<Tlv>();
            
            if (deviceInformation.PlatformInformation != null) {
                // The MCU identifier is the only raw-bytes field and goes out unchanged; the other
                // fields are integer or string leaves built by the shared context helpers.
                List<Tlv> platformVersions = new List<Tlv> {
                    CreateIntegerContextTlv((int)ProtocolPlatformInformationContextTag.PlatformMajorVersion, deviceInformation.PlatformInformation.PlatformVersion.Major),
                    CreateIntegerContextTlv((int)ProtocolPlatformInformationContextTag.PlatformMinorVersion, deviceInformation.PlatformInformation.PlatformVersion.Minor),
                    CreateIntegerContextTlv((int)ProtocolPlatformInformationContextTag.ProtocolMajorVersion, deviceInformation.PlatformInformation.ProtocolVersion.Major),
                    CreateIntegerContextTlv((int)ProtocolPlatformInformationContextTag.ProtocolMinorVersion, deviceInformation.PlatformInformation.ProtocolVersion.Minor),
                    CreateIntegerContextTlv((int)ProtocolPlatformInformationContextTag.FirmwareMajorVersion, deviceInformation.PlatformInformation.FirmwareVersion.Major),
                    CreateIntegerContextTlv((int)ProtocolPlatformInformationContextTag.FirmwareMinorVersion, deviceInformation.PlatformInformation.FirmwareVersion.Minor),
                    CreateStringContextTlv((int)ProtocolPlatformInformationContextTag.HardwareIdentifier, deviceInformation.PlatformInformation.HardwareIdentifier),
                    CreateStringContextTlv((int)ProtocolPlatformInformationContextTag.HardwareVersion, deviceInformation.PlatformInformation.HardwareVersion),
                    CreateIntegerContextTlv((int)ProtocolPlatformInformationContextTag.AsicType, (int)deviceInformation.PlatformInformation.AsicType),
                    CreateIntegerContextTlv((int)ProtocolPlatformInformationContextTag.NumberOfAsics, deviceInformation.PlatformInformation.NumberOfAsics),
                    new Tlv(new TlvIdentifier(Class.Context, (int)ProtocolPlatformInformationContextTag.McuUniqueIdentity, false), deviceInformation.PlatformInformation.MCUUniqueIdentifier),
                    CreateStringContextTlv((int)ProtocolPlatformInformationContextTag.ProjectReference, deviceInformation.PlatformInformation.ProjectReference),
                    CreateStringContextTlv((int)ProtocolPlatformInformationContextTag.PlatformReference, deviceInformation.PlatformInformation.PlatformReference),
                    CreateStringContextTlv((int)ProtocolPlatformInformationContextTag.BuildTime, deviceInformation.PlatformInformation.BuildTime),
                    CreateStringContextTlv((int)ProtocolPlatformInformationContextTag.BuildDate, deviceInformation.PlatformInformation.BuildDate)
                };

                Tlv platformTlv = new Tlv(new TlvIdentifier(Class.Context, (int) ProtocolDeviceInformationContextTag.PlatformInformation), platformVersions);
                informationTlvs.Add(platformTlv);
            }

            if (deviceInformation.DeviceInformation != null) {
                List<Tlv> deviceInfo = new List<Tlv> {
                    CreateIntegerContextTlv((int)ProtocolDeviceInformationContextTag.ProductMajorVersion, deviceInformation.DeviceInformation.ProductVersion.Major),
                    CreateIntegerContextTlv((int)ProtocolDeviceInformationContextTag.ProductMinorVersion, deviceInformation.DeviceInformation.ProductVersion.Minor),
                    CreateIntegerContextTlv((int)ProtocolDeviceInformationContextTag.PhysicalWidth, deviceInformation.DeviceInformation.PhysicalWidth),
                    CreateIntegerContextTlv((int)ProtocolDeviceInformationContextTag.PhysicalHeight, deviceInformation.DeviceInformation.PhysicalHeight),
                    CreateIntegerContextTlv((int)ProtocolDeviceInformationContextTag.NumSignalAxes, deviceInformation.DeviceInformation.NumSignalAxes)
                 };

                // Per-axis counts are written as repeated leaves all tagged 0, so only their order
                // identifies the axis, and the decoder fills its arrays in the same order.
                // Example: [32, 24] becomes two tag-0 leaves, 32 then 24.
                List<Tlv> numSignalsPerAxis = deviceInformation.DeviceInformation.NumSignalsPerAxis.Select(signalsPerAxis => CreateIntegerContextTlv(0, signalsPerAxis)).ToList();
                deviceInfo.Add(new Tlv(new TlvIdentifier(Class.Context, (int)ProtocolDeviceInformationContextTag.NumSignalsPerAxis), numSignalsPerAxis));

                List<Tlv> numLedsPerAxis = deviceInformation.DeviceInformation.NumLedsPerAxis.Select(signalsPerAxis => CreateIntegerContextTlv(0, signalsPerAxis)).ToList();
                deviceInfo.Add(new Tlv(new TlvIdentifier(Class.Context, (int)ProtocolDeviceInformationContextTag.NumLedsPerAxis), numLedsPerAxis));

                List<Tlv> numPdsPerAxis = deviceInformation.DeviceInformation.NumPdsPerAxis.Select(signalsPerAxis => CreateIntegerContextTlv(0, signalsPerAxis)).ToList();
                deviceInfo.Add(new Tlv(new TlvIdentifier(Class.Context, (int)ProtocolDeviceInformationContextTag.NumPdsPerAxis), numPdsPerAxis));

                // Placement enum values are sent as integers and cast back to LedPdPlacement on
                // decode.
                IEnumerable<Tlv> ledPdPlacementPerAxis = deviceInformation.DeviceInformation.LedPdPlacementPerAxis.Select(lp => CreateIntegerContextTlv(0, (int) lp));
                deviceInfo.Add(new Tlv(new TlvIdentifier(Class.Context, (int) ProtocolDeviceInformationContextTag.LedPdPlacement), ledPdPlacementPerAxis));

                Tlv infoTlv = new Tlv(new TlvIdentifier(Class.Context, (int) ProtocolDeviceInformationContextTag.DeviceInformation), deviceInfo);
                informationTlvs.Add(infoTlv);
            }

            return informationTlvs;
        }

        /// <summary>
        /// Writes one leaf per axis in axis order, with the tag chosen by sample width: 12 bits
        /// uses Data12bits, 16 bits uses Data16bits, and any other width uses the Axis tag from
        /// ProtocolCoreSignalsContextTag. TlvToCoreRawSignalsData reads every tag other than the
        /// two width tags as 8-bit data.
        /// </summary>
        private static IEnumerable<Tlv> CoreSignalsToTlv(RawData coreSignals) {
            List<Tlv> signalTlvs = new List<Tlv>();

            foreach (var axiSignals in coreSignals.Axes) {
                // Samples are packed at the axis's own resolution before the tag is chosen.
                byte[] data = Converters.IntegralDataToBytes(axiSignals.ResolutionBits, axiSignals.Data);
                int axisTag = axiSignals.ResolutionBits == 12 ? (int) ProtocolVectorContextTag.Data12bits
                    : axiSignals.ResolutionBits == 16 ? (int) ProtocolVectorContextTag.Data16bits : (int) ProtocolCoreSignalsContextTag.Axis;
                Tlv axisTlv = new Tlv(new TlvIdentifier(Class.Context, axisTag, false), data);
                signalTlvs.Add(axisTlv);
            }

            return signalTlvs;
        }

        /// <summary>
        /// Reverses the bit order of one byte with a multiply, mask and modulo-1023 sequence in
        /// 64-bit arithmetic. Example: 0x01 becomes 0x80 and 0x02 becomes 0x40.
        /// </summary>
        private static byte ReverseBits(byte b) {
            return (byte)((b * 0x0202020202UL & 0x010884422010UL) % 1023);
        }

        /// <summary>
        /// Allocates (Length - 1) / 8 + 1 bytes, enough for every bit: 23 bits need 3 bytes, 8 bits
        /// need 1, 9 bits need 2.
        /// </summary>
        private static List<byte> BitArrayToByteArray(BitArray bits) {
            byte[] ret = new byte[(bits.Length - 1)/8 + 1];
            // CopyTo places bit 0 of the array in the low bit of byte 0.
            bits.CopyTo(ret, 0);
            return new List<byte>(ret);
        }

        /// <summary>
        /// Builds a context-class leaf holding the serialized integer; it is internal, so other
        /// code in the assembly can reach it as well as the builders here.
        /// </summary>
        internal static Tlv CreateIntegerContextTlv(int context, int value) {
            return new Tlv(new TlvIdentifier(Class.Context, context, false), Tlv.SerializeInt(value));
        }

        /// <summary>
        /// Same as the integer helper, but the content comes from Tlv.SerializeString.
        /// </summary>
        internal static Tlv CreateStringContextTlv(int context, string value) {
            return new Tlv(new TlvIdentifier(Class.Context, context, false), Tlv.SerializeString(value));
        }

        /// <summary>
        /// Bitmask and State are written unconditionally as raw byte leaves; GlobalIntensity is
        /// optional.
        /// </summary>
        private static IEnumerable<Tlv> LightingDataToTlvs(LightingData lightingData) {
            List<Tlv> list = new List<Tlv>();

            var bitMaskTlv = new Tlv(new TlvIdentifier(Class.Context, (int)ProtocolLightingContextTag.Bitmask, false), lightingData.Bitmask);
            list.Add(bitMaskTlv);
            var stateTlv = new Tlv(new TlvIdentifier(Class.Context, (int)ProtocolLightingContextTag.State, false), lightingData.State);
            list.Add(stateTlv);
            if (lightingData.GlobalIntensity != null)
            {
                // Scales intensity to 0..65535 and truncates: 1.0 gives 65535 and 0.5 gives 32767
                // (from 32767.5). TlvToLightingData divides by 65535, so 0.5 comes back as about
                // 0.49999 rather than exactly 0.5.
                var tempFloat = (int)(lightingData.GlobalIntensity.Value * ushort.MaxValue);
                var intensityTlv = new Tlv(new TlvIdentifier(Class.Context, (int)ProtocolLightingContextTag.GlobalIntensity, false), Tlv.SerializeInt(tempFloat));
                list.Add(intensityTlv);
            }

            return list;
        }
        
        // the field of the hardware error is there when it is set
        private static IEnumerable<Tlv> StatusNotificationToTlvs(StatusNotification statusNotification) {
            // On decode, the presence of the hardware-error tag alone sets HardwareError and its
            // content is not read. Error and ErrorLog are passed as null when absent; otherwise
            // their own serializer classes build them.
            return DeviceSetData.Fields(
                statusNotification.HardwareError ? (object) true : null,
                statusNotification.SingleAxisTouchError,
                statusNotification.TouchesIgnored,
                statusNotification.LowSignalError,
                statusNotification.Error == null ? null : ErrorNotification.Serialize(statusNotification.Error),
                statusNotification.ErrorLog == null ? null : ErrorLog.Serialize(statusNotification.ErrorLog));
        }

        // the fields of ProtocolOpenShort by their place; a request has none
        private static IEnumerable<Tlv> OpenShortDataToTlvs(OpenShortInformationData openShort) {
            if (openShort == null) {
                return new List<Tlv>();
            }

            // Each ASIC entry is a context tag 0 container. Within it, the two leading nulls take
            // the first two places, so the index and the four open/short bit strings follow. A
            // null ASIC list passes null through the ?. operator. TlvToOpenShortData finds these
            // values by their ProtocolOpenShort tags.
            return DeviceSetData.Fields(
                openShort.AsicOpenShortInformations?.Select(asic => new Tlv(new TlvIdentifier(Class.Context, 0),
                    DeviceSetData.Fields(null, null, asic.AsicIndex, asic.LedsOpen, asic.LedsShort, asic.PdsOpen, asic.PdsShort))).ToList(),
                openShort.TotalNumErrors);
        }

        /// <summary>
        /// A missing Bitmask or State leaf gives a null array. A missing intensity gives a null
        /// GlobalIntensity, because dividing an int? by a float? yields null when either side is
        /// null. Example: 65535 decodes to 1.0.
        /// </summary>
        private static LightingData TlvToLightingData(Tlv payloadTlv) {
            Dictionary<int, Tlv> fields = DeviceSetData.ByTag(payloadTlv);
            Tlv bitmask, state;
            fields.TryGetValue((int) ProtocolLightingContextTag.Bitmask, out bitmask);
            fields.TryGetValue((int) ProtocolLightingContextTag.State, out state);
            return new LightingData {
                Bitmask = bitmask?.PrimitiveData,
                State = state?.PrimitiveData,
                GlobalIntensity = DeviceSetData.Int(fields, (int) ProtocolLightingContextTag.GlobalIntensity) / (float?) ushort.MaxValue
            };
        }

        /// <summary>
        /// Each setting is optional and stays null when its tag is absent. The two boolean settings
        /// travel as integers, and any non-zero value reads as true: 2 gives true, 0 gives false.
        /// This matches the 1 or 0 written by DiagnosticsSettingsDataToTlvs.
        /// </summary>
        private static DiagnosticsSettingsData TlvToDiagnosticsSettingsData(Tlv payloadTlv) {
            Dictionary<int, Tlv> fields = DeviceSetData.ByTag(payloadTlv);
            return new DiagnosticsSettingsData {
                FixedStrength = DeviceSetData.Int(fields, (int) ProtocolDiagnosticsSettings.FixedStrength),
                ForceCalibration = (DiagnosticsForceCalibration?) DeviceSetData.Int(fields, (int) ProtocolDiagnosticsSettings.ForceCalibration),
                RawSignalFiltering = DeviceSetData.Int(fields, (int) ProtocolDiagnosticsSettings.RawSignalFiltering) is int filtering ? filtering != 0 : (bool?) null,
                CalibrationStorageAreaInUse = DeviceSetData.Int(fields, (int) ProtocolDiagnosticsSettings.CalibrationStorageArea),
                SignalMaximum = DeviceSetData.Int(fields, (int) ProtocolDiagnosticsSettings.SignalMaximum) is int maximum ? maximum != 0 : (bool?) null
            };
        }

        /// <summary>
        /// Writes one boolean leaf per entry of the OperationModes map, tagged with the mode's
        /// numeric value and in the map's enumeration order. TlvToOperationModeData applies them
        /// back one by one through ToggleOperationMode.
        /// </summary>
        private static IEnumerable<Tlv> OperationModeDataToTlvs(OperationModeData operationModeData) {
            List<Tlv> list = new List<Tlv>();

            foreach (var modePairValue in operationModeData.OperationModes) {
                var tlvId = new TlvIdentifier(Class.Context, (int) modePairValue.Key, false);
                byte[] tlvValue = Tlv.SerializeBool(modePairValue.Value);
                Tlv tlv = new Tlv(tlvId, tlvValue);
                list.Add(tlv);
            }

            return list;
        }

        /// <summary>
        /// Storage id, operation type, offset and size are always written; the payload bytes only
        /// when present. StatusCode is not written; it is only read back from a
        /// StorageOperationResult tag by TlvToStorageOperation.
        /// </summary>
        private static IEnumerable<Tlv> StorageOperationDataToTlvs(StorageOperationData payload) {
            List<Tlv> list = new List<Tlv>();

            Tlv tlv = new Tlv(new TlvIdentifier(Class.Context, (int) ProtocolStorageOperation.StorageId, false), Tlv.SerializeInt(payload.StorageId));
            list.Add(tlv);
            tlv = new Tlv(new TlvIdentifier(Class.Context, (int) ProtocolStorageOperation.OperationType, false), Tlv.SerializeInt((int) payload.Operation));
            list.Add(tlv);
            tlv = new Tlv(new TlvIdentifier(Class.Context, (int) ProtocolStorageOperation.Offset, false), Tlv.SerializeInt(payload.Offset));
            list.Add(tlv);
            tlv = new Tlv(new TlvIdentifier(Class.Context, (int) ProtocolStorageOperation.Size, false), Tlv.SerializeInt(payload.Size));
            list.Add(tlv);

            if (payload.Payload != null) {
                tlv = new Tlv(new TlvIdentifier(Class.Context, (int) ProtocolStorageOperation.Payload, false), payload.Payload);
                list.Add(tlv);
            }

            return list;
        }

        /// <summary>
        /// Writes only the settings that are set. Booleans become 1 or 0 through Convert.ToInt32,
        /// and the calibration enum becomes its integer value.
        /// </summary>
        private static IEnumerable<Tlv> DiagnosticsSettingsDataToTlvs(DiagnosticsSettingsData diagnosticsSettings) {
            List<Tlv> list = new List<Tlv>();

            if (diagnosticsSettings.FixedStrength != null) {
                Tlv tlv = new Tlv(new TlvIdentifier(Class.Context, (int) ProtocolDiagnosticsSettings.FixedStrength, false), Tlv.SerializeInt(diagnosticsSettings.FixedStrength.Value));
                list.Add(tlv);
            }

            if (diagnosticsSettings.ForceCalibration != null) {
                Tlv tlv = new Tlv(new TlvIdentifier(Class.Context, (int) ProtocolDiagnosticsSettings.ForceCalibration, false), Tlv.SerializeInt((int) diagnosticsSettings.ForceCalibration.Value));
                list.Add(tlv);
            }

            if (diagnosticsSettings.RawSignalFiltering != null) {
                Tlv tlv = new Tlv(new TlvIdentifier(Class.Context, (int)ProtocolDiagnosticsSettings.RawSignalFiltering, false), Tlv.SerializeInt(Convert.ToInt32(diagnosticsSettings.RawSignalFiltering.Value)));
                list.Add(tlv);
            }

            if (diagnosticsSettings.CalibrationStorageAreaInUse != null) {
                Tlv tlv = new Tlv(new TlvIdentifier(Class.Context, (int)ProtocolDiagnosticsSettings.CalibrationStorageArea, false), Tlv.SerializeInt(diagnosticsSettings.CalibrationStorageAreaInUse.Value));
                list.Add(tlv);
            }

            if (diagnosticsSettings.SignalMaximum != null) {
                Tlv tlv = new Tlv(new TlvIdentifier(Class.Context, (int)ProtocolDiagnosticsSettings.SignalMaximum, false), Tlv.SerializeInt(Convert.ToInt32(diagnosticsSettings.SignalMaximum.Value)));
                list.Add(tlv);
            }

            return list;
        }

        /// <summary>
        /// Writes only configured fields, in a fixed order. The three nested groups (sub-touch
        /// active area, size restriction, HID display size) each become a container whenever the
        /// group object exists, even if all its own fields are null. Decoding such an empty
        /// container yields a group object with every field null rather than a null group.
        /// </summary>
        private static IEnumerable<Tlv> DeviceConfigurationDataToTlvs(DeviceConfigurationData deviceConfiguration) {
            List<Tlv> list = new List<Tlv>();

            if (deviceConfiguration.NumberOfTrackedTouches != null)
            {
                Tlv tlv = new Tlv(new TlvIdentifier(Class.Context, (int)ProtocolDeviceConfigurationTag.NumberOfTrackedTouches, false), Tlv.SerializeInt(deviceConfiguration.NumberOfTrackedTouches.Value));
                list.Add(tlv);
            }

            if (deviceConfiguration.TrackingMinDistanceMove != null)
            {
                Tlv tlv = new Tlv(new TlvIdentifier(Class.Context, (int)ProtocolDeviceConfigurationTag.TrackingMinDistanceMove, false), Tlv.SerializeInt(deviceConfiguration.TrackingMinDistanceMove.Value));
                list.Add(tlv);
            }

            if (deviceConfiguration.SubTouchActiveArea != null)
            {
                var tlvList = new List<Tlv>();
                if (deviceConfiguration.SubTouchActiveArea.LowBoundX != null)
                {
                    Tlv tlv = new Tlv(new TlvIdentifier(Class.Context, (int)ProtocolSubSliceActiveArea.LowBoundX, false), Tlv.SerializeInt(deviceConfiguration.SubTouchActiveArea.LowBoundX.Value));
                    tlvList.Add(tlv);
                }
                if (deviceConfiguration.SubTouchActiveArea.LowBoundY != null)
                {
                    Tlv tlv = new Tlv(new TlvIdentifier(Class.Context, (int)ProtocolSubSliceActiveArea.LowBoundY, false), Tlv.SerializeInt(deviceConfiguration.SubTouchActiveArea.LowBoundY.Value));
                    tlvList.Add(tlv);
                }
                if (deviceConfiguration.SubTouchActiveArea.HighBoundX != null)
                {
                    Tlv tlv = new Tlv(new TlvIdentifier(Class.Context, (int)ProtocolSubSliceActiveArea.HighBoundX, false), Tlv.SerializeInt(deviceConfiguration.SubTouchActiveArea.HighBoundX.Value));
                    tlvList.Add(tlv);
                }
                if (deviceConfiguration.SubTouchActiveArea.HighBoundY != null)
                {
                    Tlv tlv = new Tlv(new TlvIdentifier(Class.Context, (int)ProtocolSubSliceActiveArea.HighBoundY, false), Tlv.SerializeInt(deviceConfiguration.SubTouchActiveArea.HighBoundY.Value));
                    tlvList.Add(tlv);
                }
                if (deviceConfiguration.SubTouchActiveArea.ReverseX != null)
                {
                    Tlv tlv = new Tlv(new TlvIdentifier(Class.Context, (int)ProtocolSubSliceActiveArea.ReverseX, false), Tlv.SerializeBool(deviceConfiguration.SubTouchActiveArea.ReverseX.Value));
                    tlvList.Add(tlv);
                }
                if (deviceConfiguration.SubTouchActiveArea.ReverseY != null)
                {
                    Tlv tlv = new Tlv(new TlvIdentifier(Class.Context, (int)ProtocolSubSliceActiveArea.ReverseY, false), Tlv.SerializeBool(deviceConfiguration.SubTouchActiveArea.ReverseY.Value));
                    tlvList.Add(tlv);
                }
                if (deviceConfiguration.SubTouchActiveArea.FlipXY != null)
                {
                    Tlv tlv = new Tlv(new TlvIdentifier(Class.Context, (int)ProtocolSubSliceActiveArea.FlipXY, false), Tlv.SerializeBool(deviceConfiguration.SubTouchActiveArea.FlipXY.Value));
                    tlvList.Add(tlv);
                }
                if (deviceConfiguration.SubTouchActiveArea.OffsetX != null)
                {
                    Tlv tlv = new Tlv(new TlvIdentifier(Class.Context, (int)ProtocolSubSliceActiveArea.OffsetX, false), Tlv.SerializeInt(deviceConfiguration.SubTouchActiveArea.OffsetX.Value));
                    tlvList.Add(tlv);
                }
                if (deviceConfiguration.SubTouchActiveArea.OffsetY != null)
                {
                    Tlv tlv = new Tlv(new TlvIdentifier(Class.Context, (int)ProtocolSubSliceActiveArea.OffsetY, false), Tlv.SerializeInt(deviceConfiguration.SubTouchActiveArea.OffsetY.Value));
                    tlvList.Add(tlv);
                }
                // The container is added after its optional children are collected, so an area
                // with no values still sends an empty container.
                Tlv subTouchActiveArea = new Tlv(new TlvIdentifier(Class.Context, (int)ProtocolDeviceConfigurationTag.SubTouchActiveArea), tlvList);
                list.Add(subTouchActiveArea);
            }

            if (deviceConfiguration.ReferenceSignalConfig != null)
            {
                Tlv tlv = new Tlv(new TlvIdentifier(Class.Context, (int)ProtocolDeviceConfigurationTag.ReferenceSignalConfig, false), Tlv.SerializeInt(deviceConfiguration.ReferenceSignalConfig.Value));
                list.Add(tlv);
            }

            if (deviceConfiguration.SizeRestriction != null)
            {
                var tlvList = new List<Tlv>();
                if (deviceConfiguration.SizeRestriction.MaxSizeEnabled != null)
                {
                    Tlv tlv = new Tlv(new TlvIdentifier(Class.Context, (int)ProtocolSizeRestriction.MaxSizeEnabled, false), Tlv.SerializeBool(deviceConfiguration.SizeRestriction.MaxSizeEnabled.Value));
                    tlvList.Add(tlv);
                }
                if (deviceConfiguration.SizeRestriction.MaxSize != null)
                {
                    Tlv tlv = new Tlv(new TlvIdentifier(Class.Context, (int)ProtocolSizeRestriction.MaxSize, false), Tlv.SerializeInt(deviceConfiguration.SizeRestriction.MaxSize.Value));
                    tlvList.Add(tlv);
                }
                if (deviceConfiguration.SizeRestriction.MinSizeEnabled != null)
                {
                    Tlv tlv = new Tlv(new TlvIdentifier(Class.Context, (int)ProtocolSizeRestriction.MinSizeEnabled, false), Tlv.SerializeBool(deviceConfiguration.SizeRestriction.MinSizeEnabled.Value));
                    tlvList.Add(tlv);
                }
                if (deviceConfiguration.SizeRestriction.MinSize != null)
                {
                    Tlv tlv = new Tlv(new TlvIdentifier(Class.Context, (int)ProtocolSizeRestriction.MinSize, false), Tlv.SerializeInt(deviceConfiguration.SizeRestriction.MinSize.Value));
                    tlvList.Add(tlv);
                }

                Tlv sizeRestrictionTlv = new Tlv(new TlvIdentifier(Class.Context, (int)ProtocolDeviceConfigurationTag.SizeRestriction), tlvList);
                list.Add(sizeRestrictionTlv);
            }

            if (deviceConfiguration.DetectionMode != null)
            {
                Tlv tlv = new Tlv(new TlvIdentifier(Class.Context, (int)ProtocolDeviceConfigurationTag.DetectionMode, false), Tlv.SerializeInt((int)deviceConfiguration.DetectionMode.Value));
                list.Add(tlv);
            }

            if (deviceConfiguration.NumberOfReportedTouches != null)
            {
                Tlv tlv = new Tlv(new TlvIdentifier(Class.Context, (int)ProtocolDeviceConfigurationTag.NumberOfReportedTouches, false), Tlv.SerializeInt(deviceConfiguration.NumberOfReportedTouches.Value));
                list.Add(tlv);
            }

            if (deviceConfiguration.HidDisplaySize != null)
            {
                var tlvList = new List<Tlv>();
                if (deviceConfiguration.HidDisplaySize.X != null)
                {
                    Tlv tlv = new Tlv(new TlvIdentifier(Class.Context, (int)ProtocolHidDisplaySize.X, false), Tlv.SerializeInt(deviceConfiguration.HidDisplaySize.X.Value));
                    tlvList.Add(tlv);
                }
                if (deviceConfiguration.HidDisplaySize.Y != null)
                {
                    Tlv tlv = new Tlv(new TlvIdentifier(Class.Context, (int)ProtocolHidDisplaySize.Y, false), Tlv.SerializeInt(deviceConfiguration.HidDisplaySize.Y.Value));
                    tlvList.Add(tlv);
                }
                Tlv hidDisplaySizeTlv = new Tlv(new TlvIdentifier(Class.Context, (int)ProtocolDeviceConfigurationTag.HidDisplaySize), tlvList);
                list.Add(hidDisplaySizeTlv);
            }
            
            if (deviceConfiguration.FloatingProtection != null)
            {
                // Floating protection content is built by DeviceSetData and placed under a
                // container tag here.
                list.Add(new Tlv(new TlvIdentifier(Class.Context, (int)ProtocolDeviceConfigurationTag.FloatingProtection), DeviceSetData.Serialize(deviceConfiguration.FloatingProtection)));
            }

            return list;
        }

        /// <summary>
        /// Reads each child's tag as the OperationMode and its content as a boolean, in wire order.
        /// Repeated tags are applied in turn through ToggleOperationMode.
        /// </summary>
        private static OperationModeData TlvToOperationModeData(IEnumerable<Tlv> payloadTlvs) {
            OperationModeData operationModeData = new OperationModeData();
            foreach (Tlv modeTlv in payloadTlvs) {
                operationModeData.ToggleOperationMode((OperationMode) modeTlv.Identifier.Tag, Tlv.DeserializeBool(modeTlv.PrimitiveData));
            }
            return operationModeData;
        }

        /// <summary>
        /// Unknown tags are skipped, and a later duplicate tag overwrites an earlier one. Each
        /// child's content is parsed as an integer before its tag is checked, including children
        /// that are then ignored.
        /// </summary>
        private static DeviceCountData TlvToDeviceCountData(Tlv payloadTlv) {
            DeviceCountData deviceCountData = new DeviceCountData();

            foreach (Tlv deviceCount in payloadTlv.Children) {
                int deviceContextTagValue = Tlv.DeserializeInt(deviceCount.PrimitiveData);

                switch ((ProtocolDeviceCountContextTag) deviceCount.Identifier.Tag) {
                    case ProtocolDeviceCountContextTag.NumDevices:
                        deviceCountData.NumDevices = deviceContextTagValue;
                        break;
                    case ProtocolDeviceCountContextTag.NumCoreDevices:
                        deviceCountData.NumCoreDevices = deviceContextTagValue;
                        break;
                    case ProtocolDeviceCountContextTag.NumAirDevices:
                        deviceCountData.NumAirDevices = deviceContextTagValue;
                        break;
                    case ProtocolDeviceCountContextTag.NumPlusDevices:
                        deviceCountData.NumPlusDevices = deviceContextTagValue;
                        break;
                    case ProtocolDeviceCountContextTag.NumLightingDevices:
                        deviceCountData.NumLightingDevices = deviceContextTagValue;
                        break;
                }
            }
            
            return deviceCountData;
        }

        /// <summary>
        /// The last recognised child decides the option, since each case overwrites EnableOption. A
        /// sample count is read only from a non-empty Enable leaf, mirroring EnableDataToTlvs.
        /// Unknown tags are skipped.
        /// </summary>
        private static EnableData TlvToEnableData(Tlv payloadTlv) {
            EnableData enableData = new EnableData();

            foreach (Tlv enableOptions in payloadTlv.Children) {

                switch ((ProtocolEnableContextTag)enableOptions.Identifier.Tag) {
                    case ProtocolEnableContextTag.Disable:
                        enableData.EnableOption = EnableOptions.Disable;
                        break;
                    case ProtocolEnableContextTag.Enable:
                        enableData.EnableOption = EnableOptions.Enable;
                        if (enableOptions.PrimitiveData.Length > 0) {
                            enableData.NumSamples = Tlv.DeserializeInt(enableOptions.PrimitiveData);
                        }

                        break;
                    case ProtocolEnableContextTag.SoftReset:
                        enableData.EnableOption = EnableOptions.Reset;
                        break;
                }
            }

            return enableData;
        }

        /// <summary>
        /// Allocates one axis per child, then fills them in wire order. The width comes from the
        /// tag: Data12bits gives 12, Data16bits gives 16, any other tag gives 8. Example: children
        /// tagged Data16bits then Axis give axes at 16 and 8 bits. The timestamp is set only when
        /// the third message child carries the TimeStamp tag.
        /// </summary>
        private static RawData TlvToCoreRawSignalsData(Tlv payloadTlv, Tlv timestampTlv) {
            RawData coreRawData = new RawData {
                Axes = new CoreSignalAxis[payloadTlv.Children.Count()]
            };

            // timestampTlv is null when there is no third child; the ?. operator then makes the
            // comparison false.
            if (timestampTlv?.Identifier.Tag == (int) ProtocolNotificationContextTag.TimeStamp) {
                coreRawData.Timestamp = Tlv.DeserializeInt(timestampTlv.PrimitiveData);
            }

            int i = 0;
            foreach (Tlv axisTlv in payloadTlv.Children) {
                int dataResolution = 8;
                if (axisTlv.Identifier.Tag == (int)ProtocolVectorContextTag.Data12bits) {
                    dataResolution = 12;
                } else if (axisTlv.Identifier.Tag == (int) ProtocolVectorContextTag.Data16bits) {
                    dataResolution = 16;
                }

                ushort[] axisData = Converters.BytesToIntegralData(dataResolution, axisTlv.PrimitiveData);
                CoreSignalAxis signals = new CoreSignalAxis(dataResolution, axisData);
                coreRawData.Axes[i] = signals;
                i++;
            }

            return coreRawData;
        }

        /// <summary>
        /// Walks the children in order. Data is unpacked with the DataType seen so far, so a Data
        /// leaf that arrives before the DataType leaf is read with the Vector's initial DataType.
        /// Unknown tags are ignored.
        /// </summary>
        private static Vector TlvToVector(Tlv payloadTlv) {
            Vector vector = new Vector();

            foreach (Tlv tlvElement in payloadTlv.Children) {
                switch (tlvElement.Identifier.Tag) {
                    case (int) ProtocolVectorContextTag.DataType:
                        vector.DataType = (VectorDataType) Tlv.DeserializeInt(tlvElement.PrimitiveData);
                        break;
                    case (int) ProtocolVectorContextTag.Shape:
                        // The shape container's children are read by position; their own tags are
                        // not checked.
                        Tlv[] shapes = tlvElement.Children.ToArray();
                        vector.Shape = new int[shapes.Length];
                        for(int n = 0; n < shapes.Length; n++) {
                            vector.Shape[n] = Tlv.DeserializeInt(shapes[n].PrimitiveData);
                        }

                        break;
                    case (int) ProtocolVectorContextTag.Data:
                        vector.Data = Converters.BytesToIntegralData(ConvertToResolution(vector.DataType), tlvElement.PrimitiveData);
                        break;
                }
            }

            return vector;
        }

        /// <summary>
        /// Gives the bit width per element for each vector data type. Signed and unsigned variants
        /// share a width, e.g. uint12 and int12 both give 12. Any other value throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private static int ConvertToResolution(VectorDataType dataType) {
            switch (dataType) {
                case VectorDataType.uint8: return 8;
                case VectorDataType.int8: return 8;
                case VectorDataType.uint12: return 12;
                case VectorDataType.int12: return 12;
                case VectorDataType.uint16: return 16;
                case VectorDataType.int16: return 16;
                default:
                    throw new ArgumentOutOfRangeException(nameof(dataType), dataType, null);
            }
        }

        /// <summary>
        /// Handles three optional sections by tag: platform, device and storage information. Each
        /// section object is created when its tag is seen, so a repeated section replaces the
        /// earlier one. Unknown tags at any level are ignored.
        /// </summary>
        private static DeviceInformationData TlvToDeviceInformation(Tlv payloadTlv) {
            DeviceInformationData data = new DeviceInformationData();

            foreach (Tlv tlv in payloadTlv.Children) {
                if (tlv.Identifier.Tag == (int) ProtocolDeviceInformationContextTag.PlatformInformation) {
                    // Versions start at 0.0 and the MCU identifier as an empty array, so fields
                    // absent from the message read as zero or empty rather than null.
                    data.PlatformInformation = new PlatformInformation {
                        FirmwareVersion = new Version(0, 0),
                        PlatformVersion = new Version(0, 0),
                        ProtocolVersion = new Version(0, 0),
                        MCUUniqueIdentifier = new byte[0]
                    };

                    foreach (Tlv platformInformation in tlv.Children) {
                        switch ((ProtocolPlatformInformationContextTag) platformInformation.Identifier.Tag) {
                            case ProtocolPlatformInformationContextTag.PlatformMajorVersion:
                                data.PlatformInformation.PlatformVersion.Major = Tlv.DeserializeInt(platformInformation.PrimitiveData);
                                break;
                            case ProtocolPlatformInformationContextTag.PlatformMinorVersion:
                                data.PlatformInformation.PlatformVersion.Minor = Tlv.DeserializeInt(platformInformation.PrimitiveData);
                                break;
                            case ProtocolPlatformInformationContextTag.ProtocolMajorVersion:
                                data.PlatformInformation.ProtocolVersion.Major = Tlv.DeserializeInt(platformInformation.PrimitiveData);
                                break;
                            case ProtocolPlatformInformationContextTag.ProtocolMinorVersion:
                                data.PlatformInformation.ProtocolVersion.Minor = Tlv.DeserializeInt(platformInformation.PrimitiveData);
                                break;
                            case ProtocolPlatformInformationContextTag.FirmwareMajorVersion:
                                data.PlatformInformation.FirmwareVersion.Major = Tlv.DeserializeInt(platformInformation.PrimitiveData);
                                break;
                            case ProtocolPlatformInformationContextTag.FirmwareMinorVersion:
                                data.PlatformInformation.FirmwareVersion.Minor = Tlv.DeserializeInt(platformInformation.PrimitiveData);
                                break;
                            case ProtocolPlatformInformationContextTag.HardwareIdentifier:
                                data.PlatformInformation.HardwareIdentifier = Tlv.DeserializeString(platformInformation.PrimitiveData);
                                break;
                            case ProtocolPlatformInformationContextTag.HardwareVersion:
                                data.PlatformInformation.HardwareVersion = Tlv.DeserializeString(platformInformation.PrimitiveData);
                                break;
                            case ProtocolPlatformInformationContextTag.AsicType:
                                data.PlatformInformation.AsicType = (AsicType) Tlv.DeserializeInt(platformInformation.PrimitiveData);
                                break;
                            case ProtocolPlatformInformationContextTag.NumberOfAsics:
                                data.PlatformInformation.NumberOfAsics = Tlv.DeserializeInt(platformInformation.PrimitiveData);
                                break;
                            case ProtocolPlatformInformationContextTag.McuUniqueIdentity:
                                data.PlatformInformation.MCUUniqueIdentifier = platformInformation.PrimitiveData;
                                break;
                            case ProtocolPlatformInformationContextTag.ProjectReference:
                                data.PlatformInformation.ProjectReference = Tlv.DeserializeString(platformInformation.PrimitiveData);
                                break;
                            case ProtocolPlatformInformationContextTag.PlatformReference:
                                data.PlatformInformation.PlatformReference = Tlv.DeserializeString(platformInformation.PrimitiveData);
                                break;
                            case ProtocolPlatformInformationContextTag.BuildTime:
                                data.PlatformInformation.BuildTime = Tlv.DeserializeString(platformInformation.PrimitiveData);
                                break;
                            case ProtocolPlatformInformationContextTag.BuildDate:
                                data.PlatformInformation.BuildDate = Tlv.DeserializeString(platformInformation.PrimitiveData);
                                break;
                        }
                    }
                } else if (tlv.Identifier.Tag == (int) ProtocolDeviceInformationContextTag.DeviceInformation) {
                    // Only ProductVersion gets a default; the per-axis arrays keep whatever a new
                    // DeviceInformation holds until their containers arrive.
                    data.DeviceInformation = new DeviceInformation {ProductVersion = new Version(0, 0)};

                    foreach (Tlv deviceInformation in tlv.Children) {
                        switch ((ProtocolDeviceInformationContextTag) deviceInformation.Identifier.Tag) {
                            case ProtocolDeviceInformationContextTag.ProductMajorVersion:
                                data.DeviceInformation.ProductVersion.Major = Tlv.DeserializeInt(deviceInformation.PrimitiveData);

                                break;
                            case ProtocolDeviceInformationContextTag.ProductMinorVersion:
                                data.DeviceInformation.ProductVersion.Minor = Tlv.DeserializeInt(deviceInformation.PrimitiveData);
                                break;
                            case ProtocolDeviceInformationContextTag.PhysicalWidth:
                                data.DeviceInformation.PhysicalWidth = Tlv.DeserializeInt(deviceInformation.PrimitiveData);
                                break;
                            case ProtocolDeviceInformationContextTag.PhysicalHeight:
                                data.DeviceInformation.PhysicalHeight = Tlv.DeserializeInt(deviceInformation.PrimitiveData);
                                break;
                            case ProtocolDeviceInformationContextTag.NumSignalAxes:
                                data.DeviceInformation.NumSignalAxes = Tlv.DeserializeInt(deviceInformation.PrimitiveData);
                                break;
                            case ProtocolDeviceInformationContextTag.NumSignalsPerAxis: {
                                // Arrays are sized by child count and filled in order, matching
                                // the tag-0 leaves written by DeviceInformationToTlvs; the
                                // children's own tags are not checked.
                                data.DeviceInformation.NumSignalsPerAxis = new int[deviceInformation.Children.Count()];
                                int index = 0;
                                foreach (Tlv signal in deviceInformation.Children) {
                                    data.DeviceInformation.NumSignalsPerAxis[index] = Tlv.DeserializeInt(signal.PrimitiveData);
                                    index ++;
                                }
                                break;
                            }
                            case ProtocolDeviceInformationContextTag.NumLedsPerAxis: {
                                data.DeviceInformation.NumLedsPerAxis = new int[deviceInformation.Children.Count()];
                                int index = 0;
                                foreach (Tlv leds in deviceInformation.Children) {
                                    data.DeviceInformation.NumLedsPerAxis[index] = Tlv.DeserializeInt(leds.PrimitiveData);
                                    index++;
                                }
                                break;
                            }
                            case ProtocolDeviceInformationContextTag.NumPdsPerAxis: {
                                data.DeviceInformation.NumPdsPerAxis = new int[deviceInformation.Children.Count()];
                                int index = 0;
                                foreach (Tlv pds in deviceInformation.Children) {
                                    data.DeviceInformation.NumPdsPerAxis[index] = Tlv.DeserializeInt(pds.PrimitiveData);
                                    index++;
                                }
                                break;
                            }
                            case ProtocolDeviceInformationContextTag.LedPdPlacement: {
                                data.DeviceInformation.LedPdPlacementPerAxis = new LedPdPlacement[deviceInformation.Children.Count()];
                                int index = 0;
                                foreach (Tlv lpPlacement in deviceInformation.Children) {
                                    data.DeviceInformation.LedPdPlacementPerAxis[index] = (LedPdPlacement) Tlv.DeserializeInt(lpPlacement.PrimitiveData);
                                    index ++;
                                }
                                break;
                            }
                        }
                    }
                } else if (tlv.Identifier.Tag == (int) ProtocolDeviceInformationContextTag.StorageInformation) {
                    // Storage information has no counterpart on the encode side.
                    data.StorageInformation = new StorageInformation();

                    foreach (Tlv tlv1 in tlv.Children) {
                        switch ((ProtocolDeviceInformationContextStorageInformationTag) tlv1.Identifier.Tag) {
                            case ProtocolDeviceInformationContextStorageInformationTag.StorageArea:
                                // StorageArea is a container of per-area containers: the outer
                                // count sizes the array, and each inner container fills one
                                // element whose leaves are matched by tag.
                                data.StorageInformation.StorageAreas = new StorageArea[tlv1.Children.Count()];
                                int index = 0;
                                foreach (Tlv tlv2 in tlv1.Children) {
                                    // Each element is created before its leaves are read, so an
                                    // area with no known leaves still appears with default values.
                                    data.StorageInformation.StorageAreas[index] = new StorageArea();
                                    foreach (Tlv areaTlv in tlv2.Children) {
                                        switch ((ProtocolDeviceInformationContextStorageInformationStorageAreaTag) areaTlv.Identifier.Tag) {
                                            case ProtocolDeviceInformationContextStorageInformationStorageAreaTag.AreaId:
                                                data.StorageInformation.StorageAreas[index].Id = Tlv.DeserializeInt(areaTlv.PrimitiveData);
                                                break;
                                            case ProtocolDeviceInformationContextStorageInformationStorageAreaTag.Description:
                                                data.StorageInformation.StorageAreas[index].Description = Tlv.DeserializeString(areaTlv.PrimitiveData);
                                                break;
                                            case ProtocolDeviceInformationContextStorageInformationStorageAreaTag.AreaType:
                                                data.StorageInformation.StorageAreas[index].Type = (StorageType) Tlv.DeserializeInt(areaTlv.PrimitiveData);
                                                break;
                                            case ProtocolDeviceInformationContextStorageInformationStorageAreaTag.AreaLocation:
                                                data.StorageInformation.StorageAreas[index].Location = (StorageLocation) Tlv.DeserializeInt(areaTlv.PrimitiveData);
                                                break;
                                            case ProtocolDeviceInformationContextStorageInformationStorageAreaTag.AreaSize:
                                                data.StorageInformation.StorageAreas[index].Size = Tlv.DeserializeInt(areaTlv.PrimitiveData);
                                                break;
                                            case ProtocolDeviceInformationContextStorageInformationStorageAreaTag.DeleteLevels:
                                                data.StorageInformation.StorageAreas[index].DeleteLevel = Tlv.DeserializeInt(areaTlv.PrimitiveData);
                                                break;
                                            case ProtocolDeviceInformationContextStorageInformationStorageAreaTag.AreaBlockSize:
                                                data.StorageInformation.StorageAreas[index].BlockSize = Tlv.DeserializeInt(areaTlv.PrimitiveData);
                                                break;
                                        }
                                    }
                                    index ++;
                                }
                                break;
                            case ProtocolDeviceInformationContextStorageInformationTag.MaxStorageReadSize:
                                data.StorageInformation.MaxStorageReadSize = Tlv.DeserializeInt(tlv1.PrimitiveData);
                                break;
                            case ProtocolDeviceInformationContextStorageInformationTag.MaxStorageWriteSize:
                                data.StorageInformation.MaxStorageWriteSize = Tlv.DeserializeInt(tlv1.PrimitiveData);
                                break;
                        }
                    }
                    
                }
            }

            return data;
        }
        /// <summary>
        /// Fields are matched by tag in any order; tags without a case are skipped, and later
        /// duplicates overwrite earlier ones. Unlike the encoder, this also reads the operation
        /// result code.
        /// </summary>
        private static StorageOperationData TlvToStorageOperation(Tlv childTlv) {
            StorageOperationData output = new StorageOperationData();
            
            foreach (Tlv tlv in childTlv.Children) {
                switch ((ProtocolStorageOperation) tlv.Identifier.Tag) {
                    case ProtocolStorageOperation.StorageId:
                        output.StorageId = Tlv.DeserializeInt(tlv.PrimitiveData);
                        break;
                    case ProtocolStorageOperation.OperationType:
                        output.Operation = (StorageOperationData.OperationType) Tlv.DeserializeInt(tlv.PrimitiveData);
                        break;
                    case ProtocolStorageOperation.Offset:
                        output.Offset = Tlv.DeserializeInt(tlv.PrimitiveData);
                        break;
                    case ProtocolStorageOperation.Size:
                        output.Size = Tlv.DeserializeInt(tlv.PrimitiveData);
                        break;
                    case ProtocolStorageOperation.Payload:
                        output.Payload = tlv.PrimitiveData;
                        break;
                    case ProtocolStorageOperation.StorageOperationResult:
                        output.StatusCode = (StorageOperationStatusCode) Tlv.DeserializeInt(tlv.PrimitiveData);
                        break;
                }
            }

            return output;
        }

        /// <summary>
        /// Keeps each touch leaf's bytes as they arrived, one array per touch in wire order,
        /// without splitting them into id, event and coordinates. The timestamp is taken from the
        /// third message child only when it carries the TimeStamp tag.
        /// </summary>
        private static RawTouchData TlvToTouchData(Tlv childTlv, Tlv timestampTlv) {
            RawTouchData rawTouchData = new RawTouchData {
                Data = new byte[childTlv.Children.Count()][]
            };

            if (timestampTlv?.Identifier.Tag == (int) ProtocolNotificationContextTag.TimeStamp) {
                rawTouchData.Timestamp = Tlv.DeserializeInt(timestampTlv.PrimitiveData);
            }

            int index = 0;
            foreach (Tlv signalTlv in childTlv.Children) {
                rawTouchData.Data[index] = signalTlv.PrimitiveData;
                index++;
            }

            return rawTouchData;
        }

        private static TouchFormatData TlvToTouchFormatData(Tlv childrenTlv) {
            TouchFormatData touchFormatData = new TouchFormatData();

            // Only the first child is examined; any further children are ignored.
            Tlv touchDescriptor = childrenTlv.Children.FirstOrDefault();
            
            if (touchDescriptor == null) {
                // An empty payload gives a TouchFormatData with no fields set.
                return new TouchFormatData();
            }

            // A first child with another tag is rejected rather than skipped.
            if (touchDescriptor.Identifier.Tag != (int) ProtocolTouchFormatAttributesTag.Attributes) {
                throw new DeviceInterfaceException("Expected a TouchDescriptor tlv");
            }

            // The bit-string contents are reversed before the BitArray is built, and the loop
            // below counts from the end, so key k is read from index Length - 1 - k of the
            // reversed array.
            BitArray tlvBits = new BitArray(Tlv.DeserializeBitString(touchDescriptor.PrimitiveData).Reverse().ToArray());

            List<TouchBitKey> touchDataFields = new List<TouchBitKey>();
            // i runs downward while enumName rises from 0, so the fields are added in ascending
            // key order.
            for (int i = tlvBits.Length-1; i >= 0; i--) {
                int enumName = tlvBits.Length - 1 - i;
                if (tlvBits[i]) {
                    touchDataFields.Add((TouchBitKey) enumName);
                }
            }

            touchFormatData.TouchDataFields = touchDataFields.ToArray();

            return touchFormatData;
        }

        /// <summary>
        /// Sets only the axes that are present; unknown tags fall to the empty default case and the
        /// remaining axes stay unset.
        /// </summary>
        private static ResolutionData TlvToResolutionData(Tlv childrenTlv) {
            ResolutionData resolutionData = new ResolutionData();

            foreach (Tlv resolutionChildTlv in childrenTlv.Children) {
                switch ((ProtocolResolutionContextTag)resolutionChildTlv.Identifier.Tag) {
                    case ProtocolResolutionContextTag.ResX:
                        resolutionData.X = Tlv.DeserializeInt(resolutionChildTlv.PrimitiveData);
                        break;
                    case ProtocolResolutionContextTag.ResY:
                        resolutionData.Y = Tlv.DeserializeInt(resolutionChildTlv.PrimitiveData);
                        break;
                    case ProtocolResolutionContextTag.ResZ:
                        resolutionData.Z = Tlv.DeserializeInt(resolutionChildTlv.PrimitiveData);
                        break;
                    default:
                        break;
                }
            }

            return resolutionData;
        }
        /// <summary>
        /// Builds one Gesture per child, in wire order. Each gesture's leaves are matched by tag,
        /// so missing ones keep the Gesture's initial values. Timestamp handling is the same as for
        /// touches and core signals.
        /// </summary>
        private static GesturesData TlvToGestureData(Tlv gesturesTlv, Tlv timestampTlv) {
            GesturesData gesturesData = new GesturesData {
                Gestures = new Gesture[gesturesTlv.Children.Count()]
            };

            if (timestampTlv?.Identifier.Tag == (int)ProtocolNotificationContextTag.TimeStamp) {
                gesturesData.Timestamp = Tlv.DeserializeInt(timestampTlv.PrimitiveData);
            }

            int index = 0;
            foreach (Tlv gestureSingle in gesturesTlv.Children) {
                Gesture gesture = new Gesture();
                foreach (var tlv in gestureSingle.Children) {
                    switch ((ProtocolGestureContextTag) tlv.Identifier.Tag) {
                        case ProtocolGestureContextTag.Status:
                            gesture.Status = (GestureStatus) Tlv.DeserializeInt(tlv.PrimitiveData);
                            break;
                        case ProtocolGestureContextTag.Id:
                            gesture.Id = Tlv.DeserializeInt(tlv.PrimitiveData);
                            break;
                        case ProtocolGestureContextTag.Type:
                            gesture.Type = (GestureType) Tlv.DeserializeInt(tlv.PrimitiveData);
                            break;
                        case ProtocolGestureContextTag.OriginX:
                            gesture.OriginX = Tlv.DeserializeInt(tlv.PrimitiveData);
                            break;
                        case ProtocolGestureContextTag.OriginY:
                            gesture.OriginY = Tlv.DeserializeInt(tlv.PrimitiveData);
                            break;
                        case ProtocolGestureContextTag.SizeX:
                            gesture.SizeX = Tlv.DeserializeInt(tlv.PrimitiveData);
                            break;
                        case ProtocolGestureContextTag.SizeY:
                            gesture.SizeY = Tlv.DeserializeInt(tlv.PrimitiveData);
                            break;
                        case ProtocolGestureContextTag.DeltaX:
                            gesture.DeltaX = Tlv.DeserializeInt(tlv.PrimitiveData);
                            break;
                        case ProtocolGestureContextTag.DeltaY:
                            gesture.DeltaY = Tlv.DeserializeInt(tlv.PrimitiveData);
                            break;
                    }
                }

                // The index advances once per gesture container, keeping the array aligned with
                // the child count used to size it.
                gesturesData.Gestures[index] = gesture;
                index++;
            }

            return gesturesData;
        }
        /// <summary>
        /// HardwareError is set from the tag's presence alone. The three other flags are decoded as
        /// booleans, and the fault and log entries are handed to their own serializer classes.
        /// Unknown tags are ignored.
        /// </summary>
        private static StatusNotification TlvToStatusNotification(Tlv childTlv) {
            StatusNotification statusNotification = new StatusNotification();

            foreach (Tlv tlv in childTlv.Children) {
                switch (tlv.Identifier.Tag) {
                    case (int) ProtocolStatusNotificationTag.HardwareError:
                        statusNotification.HardwareError = true;
                        break;
                    case (int) ProtocolStatusNotificationTag.SingleAxisTouchError:
                        statusNotification.SingleAxisTouchError = Tlv.DeserializeBool(tlv.PrimitiveData);
                        break;
                    case (int) ProtocolStatusNotificationTag.TouchesIgnored:
                        statusNotification.TouchesIgnored = Tlv.DeserializeBool(tlv.PrimitiveData);
                        break;
                    case (int) ProtocolStatusNotificationTag.LowSignalError:
                        statusNotification.LowSignalError = Tlv.DeserializeBool(tlv.PrimitiveData);
                        break;

                    case (int)ProtocolStatusNotificationTag.ErrorSeverityFault:
                        statusNotification.Error = ErrorNotification.Deserialize(tlv);
                        break;
                    case (int)ProtocolStatusNotificationTag.ErrorSeverityLog:
                        statusNotification.ErrorLog = ErrorLog.Deserialize(tlv);
                        break;
                }
            }

            return statusNotification;
        }

        /// <summary>
        /// The ASIC-entry tag holds one container per ASIC. Each element is created before its
        /// children are read, so an ASIC with no known children still appears with default values.
        /// A repeated ASIC-entry tag replaces the whole array, and the bit strings go through
        /// Tlv.DeserializeBitString.
        /// </summary>
        private static OpenShortInformationData TlvToOpenShortData(Tlv payloadTlv)
        {
            OpenShortInformationData output = new OpenShortInformationData();

            foreach (Tlv tlv in payloadTlv.Children) {
                switch (tlv.Identifier.Tag) {
                    case (int) ProtocolOpenShort.OpenShortAsicEntry:
                        output.AsicOpenShortInformations = new AsicOpenShortInformation[tlv.Children.Count()];
                        int index = 0;
                        foreach (Tlv asicEntry in tlv.Children) {
                            output.AsicOpenShortInformations[index] = new AsicOpenShortInformation();
                            foreach (Tlv asicEntryChild in asicEntry.Children) {
                                switch (asicEntryChild.Identifier.Tag) {
                                    case (int) ProtocolOpenShort.AsicIndex:
                                        output.AsicOpenShortInformations[index].AsicIndex = Tlv.DeserializeInt(asicEntryChild.PrimitiveData);
                                        break;
                                    case (int) ProtocolOpenShort.LedsOpen:
                                        output.AsicOpenShortInformations[index].LedsOpen = Tlv.DeserializeBitString(asicEntryChild.PrimitiveData);
                                        break;
                                    case (int) ProtocolOpenShort.LedsShort:
                                        output.AsicOpenShortInformations[index].LedsShort = Tlv.DeserializeBitString(asicEntryChild.PrimitiveData);
                                        break;
                                    case (int) ProtocolOpenShort.PdsOpen:
                                        output.AsicOpenShortInformations[index].PdsOpen = Tlv.DeserializeBitString(asicEntryChild.PrimitiveData);
                                        break;
                                    case (int) ProtocolOpenShort.PdsShort:
                                        output.AsicOpenShortInformations[index].PdsShort = Tlv.DeserializeBitString(asicEntryChild.PrimitiveData);
                                        break;
                                }
                            }
                            index++;
                        }
                        break;
                    case (int) ProtocolOpenShort.TotalErrorCount:
                        // The total error count is independent of the ASIC list and may appear
                        // before or after it.
                        output.TotalNumErrors = Tlv.DeserializeInt(tlv.PrimitiveData);
                        break;
                }
            }
            return output;
        }

        /// <summary>
        /// Mirrors DeviceConfigurationDataToTlvs: top-level fields and the three nested groups are
        /// matched by tag in any order. A group object is created whenever its container appears,
        /// even an empty one, and a repeated container replaces the earlier one.
        /// </summary>
        private static DeviceConfigurationData TlvToDeviceConfigurationData(Tlv payloadTlv)
        {
            DeviceConfigurationData output = new DeviceConfigurationData();

            foreach (Tlv tlv in payloadTlv.Children) {
                switch (tlv.Identifier.Tag) {
                    case (int)ProtocolDeviceConfigurationTag.NumberOfTrackedTouches:
                        output.NumberOfTrackedTouches = Tlv.DeserializeInt(tlv.PrimitiveData);
                        break;
                    case (int)ProtocolDeviceConfigurationTag.TrackingMinDistanceMove:
                        output.TrackingMinDistanceMove = Tlv.DeserializeInt(tlv.PrimitiveData);
                        break;
                    case (int)ProtocolDeviceConfigurationTag.SubTouchActiveArea:
                        // The group is created before its children are read, so an empty container
                        // still yields a non-null SubTouchActiveArea with every bound, flag and
                        // offset null.
                        output.SubTouchActiveArea = new SubTouchActiveArea();
                        foreach (Tlv child in tlv.Children)
                        {
                            switch (child.Identifier.Tag)
                            {
                                case (int)ProtocolSubSliceActiveArea.LowBoundX:
                                    output.SubTouchActiveArea.LowBoundX = Tlv.DeserializeInt(child.PrimitiveData);
                                    break;
                                case (int)ProtocolSubSliceActiveArea.LowBoundY:
                                    output.SubTouchActiveArea.LowBoundY = Tlv.DeserializeInt(child.PrimitiveData);
                                    break;
                                case (int)ProtocolSubSliceActiveArea.HighBoundX:
                                    output.SubTouchActiveArea.HighBoundX = Tlv.DeserializeInt(child.PrimitiveData);
                                    break;
                                case (int)ProtocolSubSliceActiveArea.HighBoundY:
                                    output.SubTouchActiveArea.HighBoundY = Tlv.DeserializeInt(child.PrimitiveData);
                                    break;
                                case (int)ProtocolSubSliceActiveArea.ReverseX:
                                    output.SubTouchActiveArea.ReverseX = Tlv.DeserializeBool(child.PrimitiveData);
                                    break;
                                case (int)ProtocolSubSliceActiveArea.ReverseY:
                                    output.SubTouchActiveArea.ReverseY = Tlv.DeserializeBool(child.PrimitiveData);
                                    break;
                                case (int)ProtocolSubSliceActiveArea.FlipXY:
                                    output.SubTouchActiveArea.FlipXY = Tlv.DeserializeBool(child.PrimitiveData);
                                    break;
                                case (int)ProtocolSubSliceActiveArea.OffsetX:
                                    output.SubTouchActiveArea.OffsetX = Tlv.DeserializeInt(child.PrimitiveData);
                                    break;
                                case (int)ProtocolSubSliceActiveArea.OffsetY:
                                    output.SubTouchActiveArea.OffsetY = Tlv.DeserializeInt(child.PrimitiveData);
                                    break;
                            }
                        }
                        break;
                    case (int)ProtocolDeviceConfigurationTag.ReferenceSignalConfig:
                        output.ReferenceSignalConfig = Tlv.DeserializeInt(tlv.PrimitiveData);
                        break;
                    case (int)ProtocolDeviceConfigurationTag.SizeRestriction:
                        output.SizeRestriction = new SizeRestriction();
                        foreach (Tlv child in tlv.Children)
                        {
                            switch (child.Identifier.Tag)
                            {
                                case (int)ProtocolSizeRestriction.MaxSizeEnabled:
                                    output.SizeRestriction.MaxSizeEnabled = Tlv.DeserializeBool(child.PrimitiveData);
                                    break;
                                case (int)ProtocolSizeRestriction.MaxSize:
                                    output.SizeRestriction.MaxSize = Tlv.DeserializeInt(child.PrimitiveData);
                                    break;
                                case (int)ProtocolSizeRestriction.MinSizeEnabled:
                                    output.SizeRestriction.MinSizeEnabled = Tlv.DeserializeBool(child.PrimitiveData);
                                    break;
                                case (int)ProtocolSizeRestriction.MinSize:
                                    output.SizeRestriction.MinSize = Tlv.DeserializeInt(child.PrimitiveData);
                                    break;
                            }
                        }
                        break;
                    case (int)ProtocolDeviceConfigurationTag.DetectionMode:
                        output.DetectionMode = (DetectionMode)Tlv.DeserializeInt(tlv.PrimitiveData);
                        break;
                    case (int)ProtocolDeviceConfigurationTag.NumberOfReportedTouches:
                        output.NumberOfReportedTouches = Tlv.DeserializeInt(tlv.PrimitiveData);
                        break;
                    case (int)ProtocolDeviceConfigurationTag.HidDisplaySize:
                        output.HidDisplaySize = new HidDisplaySize();
                        foreach (Tlv child in tlv.Children)
                        {
                            switch (child.Identifier.Tag)
                            {
                                case (int)ProtocolHidDisplaySize.X:
                                    output.HidDisplaySize.X = Tlv.DeserializeInt(child.PrimitiveData);
                                    break;
                                case (int)ProtocolHidDisplaySize.Y:
                                    output.HidDisplaySize.Y = Tlv.DeserializeInt(child.PrimitiveData);
                                    break;
                            }
                        }
                        break;
                    case (int)ProtocolDeviceConfigurationTag.FloatingProtection:
                        // Floating protection is decoded by DeviceSetData, the same class that
                        // builds it on the encode side.
                        output.FloatingProtection = DeviceSetData.DeserializeFloatingProtection(tlv);
                        break;
                }
            }
            return output;
        }
    }
}
