/*
 * Dialog view model for the firmware flasher model. It mirrors the model's device details and
 * status as read-through properties, lets the user pick a .dfu file, and starts the write. Each of
 * the model's three change events refreshes all properties and command states, so the view follows
 * the model while flashing runs. Activate and Deactivate only forward to the model.
 */
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using System.Windows.Input;
using Aldatro.Common.PresentationModel.ViewModels;
using Aldatro.Workbench.ProductionTools.Model;

namespace Aldatro.Workbench.ProductionTools.PresentationModel.ViewModels
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class AirSensorProductionFirmwareFlasherDialogViewModel :
        DialogViewModelBase<AirSensorProductionFirmwareFlasher>
    {
        public AirSensorProductionFirmwareFlasherDialogViewModel(AirSensorProductionFirmwareFlasher model) :
            base(
                model, "Firmware Flasher")
        {
            WriteFirmwareCommand = CreateCommand(OnWriteFirmware,
                                                 CanWriteFirmware);
            SelectFirmwareFileCommand =
            CreateAsyncCommand(OnSelectFirmwareFile);
            // All three events go to the same handler, which refreshes everything regardless of
            // which value changed.
            model.DeviceInformationChanged += UpdateUI;
            model.IsFlashingChanged += UpdateUI;
            model.StatusTextChanged += UpdateUI;
        }

        public ICommand SelectFirmwareFileCommand { get; }

        public ICommand WriteFirmwareCommand { get; }

        public string FirmwareFilePath { get; set; }


        public bool IsFlashing => Model.IsFlashing;

        public string StatusText => Model.StatusText;

        public string Device => Model.Device;

        public string PlatformVersion => Model.PlatformVersion;

        public string ProtocolVersion => Model.ProtocolVersion;

        public string FirmwareVersion => Model.FirmwareVersion;

        public string HardwareVersion => Model.HardwareVersion;

        public string HardwareIdentifier => Model.HardwareIdentifier;

        public string MCUIdentifier => Model.MCUIdentifier;

        public string BuildTime => Model.BuildTime;

        public string BuildDate => Model.BuildDate;

        public bool CanWriteFirmware()
        {
            // Writing is allowed only when a device string is present and is not the literal
            // no-device text, a file has been chosen, and no flash is running.
            return !string.IsNullOrEmpty(Device) &&
                   !Device.Equals("No device connected") &&
                   !string.IsNullOrEmpty(FirmwareFilePath) &&
                   !Model.IsFlashing;
        }

        public void Activate()
        {
            Model.Activate();
        }

        public void Deactivate()
        {
            Model.Deactivate();
        }

        protected override bool OnCanOk()
        {
            // OK is also held back while flashing. UpdateUI re-evaluates commands on each model
            // change.
            return base.OnCanOk() && !Model.IsFlashing;
        }

        private void UpdateUI(object sender, System.EventArgs e)
        {
            NotifyAllPropertiesChanged();
            UpdateCommands();
        }

        private void OnWriteFirmware()
        {
            // The write runs on a thread pool task so the caller returns at once. Progress reaches
            // the view through the model's events.
            Task.Run(() =>
            {
                Model.WriteFirmware(FirmwareFilePath);
            });
        }

        private async Task OnSelectFirmwareFile()
        {
            var path = await DialogServices.ShowOpenFileDialog("DFU|*.dfu", "production-firmware-flasher-file", null, null);

            // A null path leaves any previously chosen file in place.
            if (path == null)
            {
                return;
            }

            FirmwareFilePath = path;
            // Refreshing commands here lets CanWriteFirmware see the new path.
            NotifyAllPropertiesChanged();
            UpdateCommands();
        }
    }
}
