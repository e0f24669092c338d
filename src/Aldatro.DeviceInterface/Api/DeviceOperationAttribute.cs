/*
 * Method-only metadata attribute that records the first protocol version supporting an operation
 * and the device types it is valid for.
 */
using System;
using Aldatro.DeviceInterface.Api.Gadget;
using Aldatro.DeviceInterface.Api.Payloads;
using Aldatro.Common.Model.Enums;

namespace Aldatro.DeviceInterface.Api {

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class DeviceOperationAttribute : Attribute {

        public ProtocolVersion SinceProtocolVersion { get; set; }
        public DeviceType ValidForDevices { get; set; }
    }
}
