using System.Threading.Tasks;
using Aldatro.DeviceInterface.Api.Gadget;
using Aldatro.DeviceInterface.Api.Payloads;
using Aldatro.Common.Model.Enums;

namespace Aldatro.DeviceInterface.Api.Device
{
    /// <summary>
    /// Members valid only on Air devices, since protocol 1.0.
    /// </summary>
    public interface IAirDevice : IZForceDevice
    {
        /// <summary>
        /// Gets the signals layout. Does only apply for Air. 
        /// </summary>
        [DeviceOperation(SinceProtocolVersion = ProtocolVersion.Protocol1_0, ValidForDevices = DeviceType.Air)]
        Task<SignalsLayout> GetSignalsLayoutAsync();
    }
}
