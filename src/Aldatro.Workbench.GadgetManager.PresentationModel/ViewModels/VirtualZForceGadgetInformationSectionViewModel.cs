using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using Aldatro.Common.PresentationModel.ViewModels;
using Aldatro.Common.Utils;
using Aldatro.Common.ZForce.Communication;
using Aldatro.DeviceInterface.Message;
using Aldatro.Workbench.GadgetManager.Model.ProjectItems;

namespace Aldatro.Workbench.GadgetManager.PresentationModel.ViewModels
{
    /// <summary>
    /// ViewModel for the pane section that displays information about the VirtualZForce Gadget
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class VirtualZForceGadgetInformationSectionViewModel : GadgetManagerSectionViewModelBase<VirtualZForceGadgetProjectItem>
    {
        /// <summary>
        /// Gets a value indicating whether device information could be read from the Gadget
        /// </summary>
        public bool DeviceInformationAvailable { get; private set; } = false;

        /// <summary>
        /// Gets a string describing the platform version of the connected Gadget
        /// </summary>
        public string PlatformVersion { get; private set; }

        /// <summary>
        /// Gets a string describing the protocol version of the connected Gadget
        /// </summary>
        public string ProtocolVersion { get; private set; }

        /// <summary>
        /// Gets a string describing the firmware version of the connected Gadget
        /// </summary>
        public string FirmwareVersion { get; private set; }

        /// <summary>
        /// Gets a string describing the hardware version of the connected Gadget
        /// </summary>
        public string HardwareVersion { get; private set; }

        /// <summary>
        /// Gets a string describing the hardware id of the connected Gadget
        /// </summary>
        public string HardwareIdentifier { get; private set; }

        /// <summary>
        /// Gets a string describing the MCU unique identifier of the connected Gadget
        /// </summary>
        public string MCUIdentifier { get; private set; }

        /// <summary>
        /// Gets a string describing the project versioning reference used for the connected Gadget build
        /// </summary>
        public string ProjectReference { get; private set; }

        /// <summary>
        /// Gets a string describing the platform versioning reference used for the connected Gadget build
        /// </summary>
        public string PlatformReference { get; private set; }

        /// <summary>
        /// Gets a string describing the build time of the Gadget's firmware
        /// </summary>
        public string BuildTime { get; private set; }

        /// <summary>
        /// Gets a string describing the build date of the Gadget's firmware
        /// </summary>
        public string BuildDate { get; private set; }

        /// <summary>
        /// Gets a string describing the I2C address of the Gadget
        /// </summary>
        public string I2CAddress { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="VirtualZForceGadgetInformationSectionViewModel"/> class
        /// </summary>
        public VirtualZForceGadgetInformationSectionViewModel()
            : base(null, null, "Gadget Information")
        {
        }

        /// <inheritdoc />
        protected override void OnSubscribeToModel()
        {
            base.OnSubscribeToModel();

            // Handlers are attached before the first refresh, so a connect, disconnect or change
            // raised while the initial reads run still triggers a fresh update.
            this.Model.ZForceGadgetConnected += this.OnZForceGadgetConnected;
            this.Model.ZForceGadgetDisconnected += this.OnZForceGadgetDisconnected;
            this.Model.ZForceGadgetChanged += this.OnZForceGadgetChanged;
            // Both updates are async void and run concurrently. Each raises
            // NotifyAllPropertiesChanged when it finishes, so the view can refresh twice in either
            // order.
            this.UpdateDeviceInformation();
            this.UpdateI2CInformation();
        }

        /// <inheritdoc />
        protected override void OnUnsubscribeFromModel()
        {
            // Detaches exactly the three handlers attached in OnSubscribeToModel, so a replaced
            // model no longer calls into this section. Base runs last, mirroring the subscribe
            // order.
            this.Model.ZForceGadgetConnected -= this.OnZForceGadgetConnected;
            this.Model.ZForceGadgetDisconnected -= this.OnZForceGadgetDisconnected;
            this.Model.ZForceGadgetChanged -= this.OnZForceGadgetChanged;

            base.OnUnsubscribeFromModel();
        }

        /// <summary>
        /// Returns the I2C address of the Gadget if connected
        /// </summary>
        /// <returns>Task with result I2CAddressData holding the I2C address, or null if no Gadget is connected</returns>
        private async Task<I2CAddressData> GetI2CAddressAsync()
        {
            // With no gadget the result is null, which UpdateI2CInformation shows as an empty
            // address.
            var gadget = this.Model.GetZForceGadget();
            if (gadget == null)
            {
                return null;
            }

            // Any failure is written to the console and returned as null. The async void caller
            // therefore treats it like a missing gadget, and nothing is thrown.
            try
            {
                return await gadget.NdiGadget.Platform.GetI2CAddressAsync();
            }
            catch (Exception e)
            {
                System.Console.WriteLine("Exception in VirtualZForceGadgetInformationSectionViewModel.GetI2CAddressAsync: " + e);
                return null;
            }
        }

        /// <summary>
        /// Updates Gadget I2C information
        /// </summary>
        private async void UpdateI2CInformation()
        {
            var data = await this.GetI2CAddressAsync();
            // An empty string, not null, when no address could be read.
            this.I2CAddress = data == null ? "" : data.Address.ToString();
            this.NotifyAllPropertiesChanged();
        }

        /// <summary>
        /// Request device information from the Gadget
        /// </summary>
        /// <returns>Task with result DeviceInformationData holding the platform information, or null if it could not be retrieved</returns>
        private async Task<DeviceInformationData> GetDeviceInformation()
        {
            try
            {
                // The pattern match also yields null when GetZForceGadget returns null or an
                // object that is not a ZForceGadget.
                if (this.Model.GetZForceGadget() is ZForceGadget gadget)
                {
                    return await gadget.GetPlatformInformationAsync();
                }
            }
            catch (Exception e)
            {
                System.Console.WriteLine("Exception in VirtualZForceGadgetInformationSectionViewModel.GetDeviceInformation: " + e);
            }

            return null;
        }

        /// <summary>
        /// Updates information about the Gadget
        /// </summary>
        private async void UpdateDeviceInformation()
        {
            var data = await this.GetDeviceInformation();
            // Without data only the availability flag is cleared. The version strings keep their
            // earlier values, so the view must rely on DeviceInformationAvailable to hide them.
            if (data == null)
            {
                this.DeviceInformationAvailable = false;
                this.NotifyAllPropertiesChanged();
                return;
            }

            // Each value becomes null when PlatformInformation or that field is missing, yet
            // DeviceInformationAvailable is still set to true below.
            this.PlatformVersion = data.PlatformInformation?.PlatformVersion?.ToString();
            this.ProtocolVersion = data.PlatformInformation?.ProtocolVersion?.ToString();
            this.FirmwareVersion = data.PlatformInformation?.FirmwareVersion?.ToString();
            this.HardwareVersion = data.PlatformInformation?.HardwareVersion;
            this.HardwareIdentifier = data.PlatformInformation?.HardwareIdentifier;
            {
                // MCUIdentifier is overwritten only when PlatformInformation exists. Otherwise it
                // keeps the value from a previous read.
                if (data.PlatformInformation != null)
                {
                    this.MCUIdentifier = ByteConverter.ToHexString(data.PlatformInformation.MCUUniqueIdentifier);
                }
            }

            this.ProjectReference = data.PlatformInformation?.ProjectReference;
            this.PlatformReference = data.PlatformInformation?.PlatformReference;
            this.BuildTime = data.PlatformInformation?.BuildTime;
            this.BuildDate = data.PlatformInformation?.BuildDate;
            this.DeviceInformationAvailable = true;
            this.NotifyAllPropertiesChanged();
        }

        /// <summary>
        /// Event handler called when the ZForce gadget is connected
        /// </summary>
        /// <param name="sender">Origin of the event</param>
        /// <param name="e">Event information</param>
        private void OnZForceGadgetConnected(object sender, EventArgs e)
        {
            // Connect, disconnect and change all trigger a full re-read. After a disconnect both
            // reads find no gadget, which clears availability and the address.
            this.UpdateDeviceInformation();
            this.UpdateI2CInformation();
        }

        /// <summary>
        /// Event handler called when the ZForce gadget is disconnected
        /// </summary>
        /// <param name="sender">Origin of the event</param>
        /// <param name="e">Event information</param>
        private void OnZForceGadgetDisconnected(object sender, EventArgs e)
        {
            this.UpdateDeviceInformation();
            this.UpdateI2CInformation();
        }

        /// <summary>
        /// Event handler called when the active ZForce gadget has changed
        /// </summary>
        /// <param name="sender">Origin of the event</param>
        /// <param name="e">Event information</param>
        private void OnZForceGadgetChanged(object sender, EventArgs e)
        {
            this.UpdateDeviceInformation();
            this.UpdateI2CInformation();
        }
    }
}
