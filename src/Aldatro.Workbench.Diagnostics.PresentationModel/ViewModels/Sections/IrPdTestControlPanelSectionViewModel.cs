/*
 * Control panel for an IR PD test item. It edits Peak and Threshold on the model, shows the
 * model's Status, and drives a cycle of start followed by stop-and-verify. Which commands are
 * available depends on the model's running and verifying flags and on whether a source device is
 * set, so paths that change these call UpdateCommands. A third command opens a per-item exports
 * folder in the file explorer, creating the folder first if needed.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Input;
using Aldatro.Common.PresentationModel.ViewModels;
using Aldatro.Workbench.Diagnostics.Model.ProjectItems;
using Aldatro.Workbench.Framework.Model;

namespace Aldatro.Workbench.Diagnostics.PresentationModel.ViewModels.Sections
{
    [Export]
    public class IrPdTestControlPanelSectionViewModel : DiagnosticsControlPanelDeviceSectionViewModel<IrPdTestProjectItem>
    {
        protected IrPdTestControlPanelSectionViewModel()
            : base("Control Panel")
        {
            StartCommand = CreateCommand(OnStart, CanStart);
            StopAndVerifyCommand = CreateAsyncCommand(OnStopAndVerifyAsync, CanStopAndVerify);
            OpenUserExportsFolderCommand = CreateAsyncCommand(OnOpenUserExportsFolder);
        }

        public ICommand StartCommand { get; }
        public ICommand StopAndVerifyCommand { get; }
        public ICommand OpenUserExportsFolderCommand { get; }

        /// <summary>
        /// The range of 0 to 3 comes from the attribute. The setter then raises change notification
        /// for every property and checks the commands again.
        /// </summary>
        [PresentableProperty("Peak", 0, "", MinValue = 0, MaxValue = 3)]
        public int Peak
        {
            get
            {
                return Model.Peak;
            }
            set
            {
                Model.Peak = value;
                NotifyAllPropertiesChanged();
                UpdateCommands();
            }
        }

        [PresentableProperty("Threshold", 0, "", MinValue = 0, MaxValue = 4096)]
        public int Threshold
        {
            get
            {
                return Model.Threshold;
            }
            set
            {
                Model.Threshold = value;
                NotifyAllPropertiesChanged();
                UpdateCommands();
            }
        }

        public string Status
        {
            get
            {
                return Model.Status;
            }
        }

        protected override void OnSubscribeToModel()
        {
            base.OnSubscribeToModel();

            Model.VirtualChannelComponent.IsVirtualSourceChannelActiveChanged += (sender, args) =>
            {
                UpdateCommands();
            };

            Model.StatusChanged += OnStatusChanged;
        }

        protected override void OnUnsubscribeFromModel()
        {
            Model.StatusChanged -= OnStatusChanged;

            base.OnUnsubscribeFromModel();
        }

        protected override void OnVirtualSourceDeviceChanged()
        {
            base.OnVirtualSourceDeviceChanged();
            UpdateCommands();
        }

        /// <summary>
        /// Runs on the thread pool, so creating the folder and starting explorer do not block the
        /// UI. For an item named Sensor, the relative path is user\exports\Sensor\, resolved
        /// against the project's local directory. The full path is quoted so that any spaces stay
        /// inside one argument.
        /// </summary>
        private Task OnOpenUserExportsFolder()
        {
            return Task.Run(() =>
            {
                var path = @"user\exports\" + Model.Name + @"\";
                var directory = Model.Project.GetLocalDirectoryInfo(path);
                if (!directory.Exists)
                {
                    directory.Create();
                }

                Process.Start("explorer", "\"" + directory.FullName + "\"");
            });
        }

        private void OnStatusChanged(object sender, System.EventArgs e)
        {
            NotifyPropertyChanged("Status");
        }

        private void OnStart()
        {
            Model.Start();
            UpdateCommands();
        }

        /// <summary>
        /// Start needs a source device that resolves and a model that is neither running nor
        /// verifying.
        /// </summary>
        private bool CanStart()
        {
            if (Model.VirtualChannelComponent.GetVirtualSourceDevice() == null)
            {
                return false;
            }

            return !Model.IsRunning && !Model.IsVerifying;
        }

        private async Task OnStopAndVerifyAsync()
        {
            // Commands are checked again only after verification finishes, since CanStart and
            // CanStopAndVerify read IsRunning and IsVerifying from the model.
            await Model.StopAndVerifyAsync();
            UpdateCommands();
        }

        /// <summary>
        /// Enabled only while the model is running and not yet verifying, so a second stop cannot
        /// begin during verification.
        /// </summary>
        private bool CanStopAndVerify()
        {
            return Model.IsRunning && !Model.IsVerifying;
        }
    }
}
