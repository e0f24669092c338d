using System;
using System.Collections.Generic;
using Aldatro.DeviceInterface.Api.Device;
using Aldatro.DeviceInterface.Serialization;

namespace Aldatro.DeviceInterface.Api.Gadget
{
    /// <summary>
    /// A connected gadget: its platform and the zForce and lighting devices the platform reports.
    /// </summary>
    public interface IGadget : IDisposable
    {
        IEnumerable<IDevice> Devices { get; }

        IPlatformDevice Platform { get; }

        ICoreDevice Core { get; }

        IPlusDevice Plus { get; }

        IAirDevice Air { get; }

        ILightingDevice Lighting { get; }

        /// <summary>
        /// Writes and reads this gadget's messages. SendRawData takes and gives bare bytes, so the
        /// caller builds and reads them, with this or otherwise.
        /// </summary>
        ISerializer Serializer { get; }

        string McuId { get; }

        /// <summary>
        /// Sends the bytes as they are; gives the bytes of the next message received, or null when none comes in time.
        /// </summary>
        byte[] SendRawData(byte[] data);
    }
}
