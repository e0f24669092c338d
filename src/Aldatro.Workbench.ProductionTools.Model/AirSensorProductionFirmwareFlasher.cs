/*
 * Watches the zForce manager and keeps the first connected gadget's platform information as
 * strings. It also runs dfu-util as a child process to write a firmware file. Activate subscribes
 * to connect and disconnect events and reads once; Deactivate unsubscribes, so the two calls must
 * be paired. Each change to IsFlashing, StatusText or the device information raises its own event,
 * and views then re-read the properties.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Aldatro.Common.ZForce.Communication;

namespace Aldatro.Workbench.ProductionTools.Model
{
    /// <summary>
    ///   Shows the connected gadget's versions and identifiers and writes a firmware file (*.dfu) to a device in DFU mode
    ///   with the USB DFU tool (dfu-util), which the production station has on its path.
    /// </summary>
    public class AirSensorProductionFirmwareFlasher
    {
        /// <summary>
        /// Device falls back to this text whenever no gadget, or no gadget name, is found. The
        /// constructor also sets it, so Device is never null.
        /// </summary>
        public const string NoDeviceConnected = "No device connected";
        public const string DfuTool = "dfu-util";

        private readonly ZForceManager zForceManager;

        public AirSensorProductionFirmwareFlasher(ZForceManager zForceManager)
        {
            this.zForceManager = zForceManager;
            Device = NoDeviceConnected;
        }

        public event EventHandler DeviceInformationChanged;

        public event EventHandler IsFlashingChanged;

        public event EventHandler StatusTextChanged;

        public bool IsFlashing { get; private set; }

        public string StatusText { get; private set; }

        public string Device { get; private set; }

        public string PlatformVersion { get; private set; }

        public string ProtocolVersion { get; private set; }

        public string FirmwareVersion { get; private set; }

        public string HardwareVersion { get; private set; }

        public string HardwareIdentifier { get; private set; }

        public string MCUIdentifier { get; private set; }

        public string BuildTime { get; private set; }

        public string BuildDate { get; private set; }

        public void Activate()
        {
            zForceManager.GadgetConnected += OnGadgetsChanged;
            zForceManager.GadgetDisconnected += OnGadgetsChanged;
            ReadDeviceInformation();
        }

        public void Deactivate()
        {
            zForceManager.GadgetConnected -= OnGadgetsChanged;
            zForceManager.GadgetDisconnected -= OnGadgetsChanged;
        }

        public void WriteFirmware(string path)
        {
            // A call made while IsFlashing is still set returns at once, without starting a second
            // write.
            if (IsFlashing)
            {
                return;
            }

            SetIsFlashing(true);
            SetStatusText($"Writing {Path.GetFileName(path)}...");

            try
            {
                // -a 0 selects alternate setting 0 and -D downloads the file to the device. The
                // path is quoted so that spaces survive. The output streams are redirected and no
                // window is created, so no console appears.
                var startInfo = new ProcessStartInfo(DfuTool, $"-a 0 -D \"{path}\"")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true
                };

                using (var process = Process.Start(startInfo))
                {
                    // Standard error is read asynchronously while standard output is drained
                    // synchronously. Reading both synchronously could stall if the tool filled the
                    // error pipe while this side waited on output.
                    var errors = process.StandardError.ReadToEndAsync();
                    process.StandardOutput.ReadToEnd();
                    process.WaitForExit();

                    // errors.Result waits for the error read to finish, so a failure message
                    // carries the tool's whole error output, trimmed. Exit code 0 counts as
                    // success.
                    SetStatusText(process.ExitCode == 0 ? "Firmware written" : $"Writing firmware failed: {errors.Result.Trim()}");
                }
            }
            catch (Exception e)
            {
                // If dfu-util cannot be started, for example because it is not on the path,
                // Process.Start throws. The exception ends up here as status text instead of
                // reaching the caller.
                SetStatusText($"Writing firmware failed: {e.Message}");
            }
            finally
            {
                // IsFlashing is reset on every path, so a failed write does not block the next
                // one.
                SetIsFlashing(false);
            }
        }

        private void OnGadgetsChanged(object sender, ZForceGadgetConnectionEventArgs e)
        {
            ReadDeviceInformation();
        }

        /// <summary>
        /// Takes the first ZForceGadget among GetGadgets(true). With none, every field becomes null
        /// and Device becomes the placeholder. All properties are set after the await, so the
        /// single event fires with every field from the same reading.
        /// </summary>
        private async void ReadDeviceInformation()
        {
            var gadget = zForceManager.GetGadgets(true).OfType<ZForceGadget>().FirstOrDefault();
            var information = gadget == null ? null : (await gadget.GetPlatformInformationAsync())?.PlatformInformation;

            Device = gadget?.Name ?? NoDeviceConnected;
            PlatformVersion = information?.PlatformVersion?.ToString();
            ProtocolVersion = information?.ProtocolVersion?.ToString();
            FirmwareVersion = information?.FirmwareVersion?.ToString();
            HardwareVersion = information?.HardwareVersion;
            HardwareIdentifier = information?.HardwareIdentifier;
            // The MCU id bytes become hex without dashes. For example, bytes 1A and 2B give
            // "1A-2B" from BitConverter and then "1A2B".
            MCUIdentifier = information?.MCUUniqueIdentifier == null ? null : BitConverter.ToString(information.MCUUniqueIdentifier).Replace("-", "");
            BuildTime = information?.BuildTime;
            BuildDate = information?.BuildDate;

            DeviceInformationChanged.Raise(this);
        }

        private void SetIsFlashing(bool isFlashing)
        {
            IsFlashing = isFlashing;
            IsFlashingChanged.Raise(this);
        }

        private void SetStatusText(string text)
        {
            StatusText = text;
            StatusTextChanged.Raise(this);
        }
    }
}
