/*
 * The platform device of a gadget, as asynchronous calls: it reads the device count, the error
 * information and thresholds, the open/short information and the I2C address, writes the error
 * thresholds and enables the error log for a session number.
 */
using System.Threading.Tasks;
using Aldatro.DeviceInterface.Message;
using Aldatro.DeviceInterface.Message.ErrorInformation;
using Aldatro.DeviceInterface.Message.ErrorThresholds;

namespace Aldatro.DeviceInterface.Api.Device
{
    public interface IPlatformDevice : IDevice
    {
        Task<DeviceCountData> GetDeviceCountAsync();

        Task<ErrorInformationData> GetErrorInformationAsync();

        Task EnableErrorLogAsync(int sessionNumber);

        Task<ErrorThresholdsData> GetErrorThresholdsAsync();

        Task SetErrorThresholdsAsync(ErrorThresholdsData errorThresholdsData);

        Task<OpenShortInformationData> GetOpenShortInformationAsync();

        Task<I2CAddressData> GetI2CAddressAsync();
    }
}
