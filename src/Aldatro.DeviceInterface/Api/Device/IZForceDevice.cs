/*
 * A zForce device's settings come as asynchronous get and set pairs, beside enabling and the touch
 * format kept from initialization. The setters take optional nullable arguments that default to
 * null. For the resolution, diagnostics, device configuration, touch mode, double-click and
 * snapping setters, the parameter order follows the context tags of the protocol fields, starting
 * at 0, so a parameter's position is its field's tag.
 */
using System.Threading.Tasks;
using Aldatro.DeviceInterface.Message;

namespace Aldatro.DeviceInterface.Api.Device
{
    /// <summary>
    /// A zForce device (core, plus or air) of a gadget: it detects touches and streams signals.
    /// </summary>
    public interface IZForceDevice : IDevice
    {
        /// <summary>
        /// The touch format the device reported when it was initialized.
        /// </summary>
        TouchFormatData TouchFormat { get; }

        /// <summary>
        /// The option's value is the request's context tag, which ProtocolEnableContextTag also
        /// numbers 0 to 2; numSamples defaults to 0.
        /// </summary>
        Task SetEnableAsync(EnableOptions enableOption, int numSamples = 0);

        Task<EnableData> GetEnableAsync();

        Task SetOperationModeAsync(OperationModeData operationModeData);

        Task<OperationModeData> GetOperationModeAsync();

        Task<TouchFormatData> GetTouchFormatAsync();

        Task<ResolutionData> GetResolutionAsync();

        /// <summary>
        /// Arguments x, y and z match the resolution tags ResX 0, ResY 1 and ResZ 2.
        /// </summary>
        Task SetResolutionAsync(int? x = null, int? y = null, int? z = null);

        Task SetDiagnosticsSettingsAsync(int? fixedStrength = null,
                                         DiagnosticsForceCalibration? forceCalibration = null,
                                         bool? rawSignalFiltering = null,
                                         int? calibrationStorageAreaInUse = null,
                                         bool? signalMaximum = null);

        Task<DeviceConfigurationData> GetDeviceConfigurationAsync();

        /// <summary>
        /// Nested settings are passed as objects: SubTouchActiveArea, SizeRestriction,
        /// HidDisplaySize and FloatingProtection sit at tags 2, 4, 7 and 8 and each carries its own
        /// numbered fields.
        /// </summary>
        Task SetDeviceConfigurationAsync(int? numberOfTrackedTouches = null,
                                         int? trackingMinDistanceMove = null,
                                         SubTouchActiveArea subTouchActiveArea = null,
                                         int? referenceSignalConfig = null,
                                         SizeRestriction sizeRestriction = null,
                                         DetectionMode? detectionMode = null,
                                         int? numberOfReportedTouches = null,
                                         HidDisplaySize hidDisplaySize = null,
                                         FloatingProtection floatingProtection = null);

        Task<FrequencyData> GetFrequencyAsync();

        Task SetFrequencyAsync(int? finger = null, int? stylus = null, int? idle = null);

        Task<TouchModeData> GetTouchModeAsync();

        /// <summary>
        /// Touch mode is tag 0, the click-on-touch time tag 1 and its radius tag 2.
        /// </summary>
        Task SetTouchModeAsync(TouchMode? touchMode = null, int? clickOnTouchTime = null, int? clickOnTouchRadius = null);

        Task<DoubleClickPreventionData> GetDoubleClickPreventionAsync();

        Task SetDoubleClickPreventionAsync(bool? enabled = null, int? time = null, int? radius = null);

        Task<SnappingFilterData> GetSnappingFilterAsync();

        /// <summary>
        /// Enabled is tag 0 and the four edges tags 1 to 4, each a SnappingDistance written as a
        /// nested pair of inner (tag 0) and outer (tag 1).
        /// </summary>
        Task SetSnappingFilterAsync(bool? enabled = null, SnappingDistance left = null, SnappingDistance right = null,
                                    SnappingDistance top = null, SnappingDistance bottom = null);
    }
}
