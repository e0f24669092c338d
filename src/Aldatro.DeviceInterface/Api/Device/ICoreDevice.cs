/*
 * The type of a gadget's Core device; it adds no members to IZForceDevice.
 */
namespace Aldatro.DeviceInterface.Api.Device
{
    public interface ICoreDevice : IZForceDevice
    {
    }
}
