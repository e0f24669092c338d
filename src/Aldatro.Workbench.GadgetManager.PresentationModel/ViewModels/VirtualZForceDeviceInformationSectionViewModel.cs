using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using Aldatro.Common.PresentationModel.ViewModels;
using Aldatro.Common.ZForce.Communication;
using Aldatro.DeviceInterface.Api.Payloads;
using Aldatro.DeviceInterface.Message;
using Aldatro.Workbench.GadgetManager.Model.ProjectItems;

namespace Aldatro.Workbench.GadgetManager.PresentationModel.ViewModels
{
    /// <summary>
    /// ViewModel for the pane section that displays information about the zForce Device
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class VirtualZForceDeviceInformationSectionViewModel : GadgetManagerSectionViewModelBase<VirtualZForceDeviceProjectItem>
    {
        /// <summary>
        /// Indicates whether device information could be read from the zForce Device
        /// </summary>
        public bool DeviceInformationAvailable { get; private set; } = false;

        /// <summary>
        /// Gets a string describing the product version of the connected zForce Device
        /// </summary>
        public string ProductVersion { get; private set; }

        /// <summary>
        /// Gets a string describing the physical width of the connected zForce Device
        /// </summary>
        public string PhysicalWidth { get; private set; }

        /// <summary>
        /// Gets a string describing the physical height of the connected zForce Device
        /// </summary>
        public string PhysicalHeight { get; private set; }

        /// <summary>
        /// Gets a string describing the number of x/y signal axes of the connected zForce Device
        /// </summary>
        public string NumSignalAxes { get; private set; }

        /// <summary>
        /// Gets a ViewModel for showing the number of signals detected on each of the signal axes of the connected zForce Device
        /// </summary>
        public DeviceInformationListViewModel NumSignalsPerAxis { get; private set; } = new DeviceInformationListViewModel();

        /// <summary>
        /// Gets a ViewModel for showing the number of LEDs in each of the signal axes of the connected zForce Device
        /// </summary>
        public DeviceInformationListViewModel NumLedsPerAxis { get; private set; } = new DeviceInformationListViewModel();

        /// <summary>
        /// Gets a ViewModel for showing the number of PDs in each of the signal axes of the connected zForce Device
        /// </summary>
        public DeviceInformationListViewModel NumPdsPerAxis { get; private set; } = new DeviceInformationListViewModel();

        /// <summary>
        /// Gets a ViewModel for showing the LED/PD placement on each axis of the connected zForce Device
        /// </summary>
        public DeviceInformationListViewModel LedPdPlacement { get; private set; } = new DeviceInformationListViewModel();

        /// <summary>
        /// Initializes a new instance of the <see cref="VirtualZForceDeviceInformationSectionViewModel"/> class
        /// </summary>
        public VirtualZForceDeviceInformationSectionViewModel()
            : base(null, null, "Device Information")
        {
        }

        /// <inheritdoc />
        protected override void OnSubscribeToModel()
        {
            base.OnSubscribeToModel();

            this.Model.ZForceDeviceConnected += this.OnZForceDeviceConnected;
            this.Model.ZForceDeviceDisconnected += this.OnZForceDeviceDisconnected;
            this.Model.ZForceDeviceChanged += this.OnZForceDeviceChanged;
            this.UpdateDeviceInformation();
        }

        /// <inheritdoc />
        protected override void OnUnsubscribeFromModel()
        {
            this.Model.ZForceDeviceConnected -= this.OnZForceDeviceConnected;
            this.Model.ZForceDeviceDisconnected -= this.OnZForceDeviceDisconnected;
            this.Model.ZForceDeviceChanged -= this.OnZForceDeviceChanged;

            base.OnUnsubscribeFromModel();
        }

        /// <summary>
        /// Worker task that connects to the zForce device if necessary and requests device information
        /// </summary>
        /// <returns>A Task with an associated result DeviceInformationData with the device information retrieved from the zForce device, if applicable and available</returns>
        private async Task<DeviceInformationData> GetDeviceInformationAsync()
        {
            // Null when nothing is connected or the digitizer is not a ZForceDigitizer, which the
            // caller treats as "no information".
            if (this.Model.GetZForceDigitizer() is ZForceDigitizer digitizer)
            {
                return await digitizer.GetDeviceInformationAsyncSafe();
            }

            return null;
        }

        /// <summary>
        /// Updates information about the zForce device
        /// </summary>
        private async void UpdateDeviceInformation()
        {
            var data = await this.GetDeviceInformationAsync();
            if (data == null)
            {
                this.ChangeDeviceInfoState(false);
                return;
            }

            // The setters raise no notifications. ChangeDeviceInfoState publishes all values at
            // once at the end. If DeviceInformation is null, the texts become null.
            this.ProductVersion = data.DeviceInformation?.ProductVersion.ToString();
            this.PhysicalWidth = data.DeviceInformation?.PhysicalWidth.ToString();
            this.PhysicalHeight = data.DeviceInformation?.PhysicalHeight.ToString();
            this.NumSignalAxes = data.DeviceInformation?.NumSignalAxes.ToString();

            // An absent or empty list leaves the previous list view model in place instead of
            // replacing it with an empty one.
            if (data.DeviceInformation?.NumSignalsPerAxis != null &&
                data.DeviceInformation.NumSignalsPerAxis.Any())
            {
                var items = data.DeviceInformation.NumSignalsPerAxis.Select(item => item.ToString());
                this.NumSignalsPerAxis = new DeviceInformationListViewModel(items);
            }

            if (data.DeviceInformation?.NumLedsPerAxis != null &&
                data.DeviceInformation.NumLedsPerAxis.Any())
            {
                var items = data.DeviceInformation.NumLedsPerAxis.Select(item => item.ToString());
                this.NumLedsPerAxis = new DeviceInformationListViewModel(items);
            }

            if (data.DeviceInformation?.NumPdsPerAxis != null &&
                data.DeviceInformation.NumPdsPerAxis.Any())
            {
                var items = data.DeviceInformation.NumPdsPerAxis.Select(item => item.ToString());
                this.NumPdsPerAxis = new DeviceInformationListViewModel(items);
            }

            if (data.DeviceInformation?.LedPdPlacementPerAxis != null &&
                data.DeviceInformation.LedPdPlacementPerAxis.Any())
            {
                var items = data.DeviceInformation.LedPdPlacementPerAxis.Select(item => item.ToString());
                this.LedPdPlacement = new DeviceInformationListViewModel(items);
            }

            this.ChangeDeviceInfoState(true);
        }

        /// <summary>
        /// Updates when device info is acquired
        /// </summary>
        /// <param name="deviceInfo">True when information is succesfully updated</param>
        private void ChangeDeviceInfoState(bool deviceInfo)
        {
            // A repeated failure while already unavailable raises nothing. A success always
            // notifies, since the values above may have changed.
            if (!deviceInfo && !this.DeviceInformationAvailable)
            {
                return;
            }

            this.DeviceInformationAvailable = deviceInfo;
            this.NotifyAllPropertiesChanged();
        }

        /// <summary>
        /// Event handler called when the ZForce device is connected
        /// </summary>
        /// <param name="sender">Origin of the event</param>
        /// <param name="e">Event information</param>
        private void OnZForceDeviceConnected(object sender, System.EventArgs e)
        {
            this.UpdateDeviceInformation();
        }

        /// <summary>
        /// Event handler called when the ZForce device is disconnected
        /// </summary>
        /// <param name="sender">Origin of the event</param>
        /// <param name="e">Event information</param>
        private void OnZForceDeviceDisconnected(object sender, System.EventArgs e)
        {
            this.UpdateDeviceInformation();
        }

        /// <summary>
        /// Event handler called when the active ZForce device has changed
        /// </summary>
        /// <param name="sender">Origin of the event</param>
        /// <param name="e">Event information</param>
        private void OnZForceDeviceChanged(object sender, System.EventArgs e)
        {
            this.UpdateDeviceInformation();
        }
    }
}
