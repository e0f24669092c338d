/*
 * The type of a gadget's Plus device; it adds no members to IZForceDevice.
 */
namespace Aldatro.DeviceInterface.Api.Device
{
    public interface IPlusDevice : IZForceDevice
    {
    }
}
