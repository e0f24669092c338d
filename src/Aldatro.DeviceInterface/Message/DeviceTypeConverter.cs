/*
 * Maps between the library's DeviceType and the protocol's ZForceDeviceType in both directions,
 * using the same seven kinds. Any value outside those seven throws ArgumentOutOfRangeException
 * naming the parameter and carrying the rejected value. A kind added to either enum must be added
 * to both switches, or converting it will throw.
 */
namespace Aldatro.DeviceInterface.Message
{
    using System;

    using Aldatro.DeviceInterface.Api.Payloads;
    using Aldatro.Common.Model.Enums;
    using ProtocolDeviceType = Aldatro.Common.ZForce.Communication.ZForceDeviceType;

    internal static class DeviceTypeConverter
    {
        /// <summary>
        /// For example, DeviceType.Air becomes ProtocolDeviceType.Air, the address kind
        /// HexGenerator uses for every request.
        /// </summary>
        public static ProtocolDeviceType ToProtocolDeviceType(DeviceType deviceType)
        {
            switch (deviceType)
            {
                case DeviceType.Platform:
                    return ProtocolDeviceType.Platform;
                case DeviceType.Core:
                    return ProtocolDeviceType.Core;
                case DeviceType.Plus:
                    return ProtocolDeviceType.Plus;
                case DeviceType.Air:
                    return ProtocolDeviceType.Air;
                case DeviceType.Lighting:
                    return ProtocolDeviceType.Lighting;
                case DeviceType.Blob:
                    return ProtocolDeviceType.Blob;
                case DeviceType.Radius:
                    return ProtocolDeviceType.Radius;
                default:
                    throw new ArgumentOutOfRangeException(nameof(deviceType), deviceType, null);
            }
        }

        /// <summary>
        /// This is the reverse of ToProtocolDeviceType. Converting a supported kind one way and
        /// then back gives the original value.
        /// </summary>
        public static DeviceType ToNdiDeviceType(ProtocolDeviceType protocolDeviceType)
        {
            switch (protocolDeviceType)
            {
                case ProtocolDeviceType.Platform:
                    return DeviceType.Platform;
                case ProtocolDeviceType.Core:
                    return DeviceType.Core;
                case ProtocolDeviceType.Air:
                    return DeviceType.Air;
                case ProtocolDeviceType.Plus:
                    return DeviceType.Plus;
                case ProtocolDeviceType.Lighting:
                    return DeviceType.Lighting;
                case ProtocolDeviceType.Blob:
                    return DeviceType.Blob;
                case ProtocolDeviceType.Radius:
                    return DeviceType.Radius;
                default:
                    throw new ArgumentOutOfRangeException(nameof(protocolDeviceType), protocolDeviceType, null);
            }
        }
    }
}
