/*
 * Control panel for an ErrorSettingsProjectItem that adds two commands to the gadget selection
 * inherited from its base. One command runs the model's device error status update on a worker
 * thread and is enabled only while the model reports a valid gadget. The other creates the item's
 * export folder if it is missing and opens it in Explorer. Model events for error information and
 * for gadget connect and disconnect re-evaluate the commands.
 */
using System.ComponentModel.Composition;
using Aldatro.Workbench.Diagnostics.Model.ProjectItems;
using Aldatro.Workbench.Framework.PresentationModel.ViewModels;
using System.Windows.Input;
using System.Threading.Tasks;
using Aldatro.Workbench.Framework.Model;
using System.IO;
using System.Diagnostics;

namespace Aldatro.Workbench.Diagnostics.PresentationModel.ViewModels.Sections
{
    [Export]
    public class ErrorSettingsControlPanelSectionViewModel : DiagnosticsControlPanelGadgetSectionViewModel<ErrorSettingsProjectItem>
    {
        protected ErrorSettingsControlPanelSectionViewModel()
            : base("Control Panel")
        {
            UpdateLogsCommand = CreateAsyncCommand(OnUpdateLogs, CanUpdateLogs);
            OpenUserExportsFolderCommand = CreateAsyncCommand(OnOpenUserExportsFolder, null);
        }

        private Task OnOpenUserExportsFolder()
        {
            // Runs on a thread-pool thread, so the folder check, creation and Explorer launch do
            // not block the caller.
            return Task.Run(() =>
            {
                // The folder is user\exports\<item name>\ under the project's local directory; for
                // example, an item named Unit1 gives user\exports\Unit1\.
                string relativePath = @"user\exports\" + Model.Name + @"\";
                var fullPath = Model.Project.GetLocalDirectoryInfo(relativePath);
                if (!fullPath.Exists)
                    fullPath.Create();

                // The quotes keep a path that contains spaces as a single Explorer argument.
                Process.Start("explorer", "\"" + fullPath.FullName + "\"");
            });
        }

        protected override void OnSubscribeToModel()
        {
            base.OnSubscribeToModel();
            Model.ErrorInformationChanged += OnErrorInformationChanged;
            Model.PhysicalGadgetConnected += OnPhysicalGadgetChanged;
            Model.PhysicalGadgetDisconnected += OnPhysicalGadgetChanged;
        }

        protected override void OnUnsubscribeFromModel()
        {
            base.OnUnsubscribeFromModel();

            Model.ErrorInformationChanged -= OnErrorInformationChanged;
            Model.PhysicalGadgetConnected -= OnPhysicalGadgetChanged;
            Model.PhysicalGadgetDisconnected -= OnPhysicalGadgetChanged;
        }

        private void OnErrorInformationChanged(object sender, System.EventArgs e)
        {
            // Both handlers only refresh the commands, so UpdateLogsCommand can follow
            // HasValidGadget.
            UpdateCommands();
        }

        private void OnPhysicalGadgetChanged(object sender, System.EventArgs e)
        {
            UpdateCommands();
        }

        private bool CanUpdateLogs()
        {
            return Model.HasValidGadget();
        }

        private async Task OnUpdateLogs()
        {
            // The model call runs on a task started by Task.Factory.StartNew, off the caller's
            // thread.
            await Task.Factory.StartNew(() => Model.UpdateDeviceErroStatus());
        }

        public ICommand UpdateLogsCommand { get; }

        public ICommand OpenUserExportsFolderCommand { get; }
    }
}
