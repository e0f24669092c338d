/*
 * Sets a lighting device's bitmask, state and global intensity, each optional and defaulting to
 * null.
 */
using System.Threading.Tasks;

namespace Aldatro.DeviceInterface.Api.Device
{
    public interface ILightingDevice : IDevice
    {
        Task SetLightingAsync(byte[] bitmask = null, byte[] state = null, float? globalIntensity = null);
    }
}
