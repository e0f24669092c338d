/*
 * Control panel for an Open Short test item, with one command that runs the test when the model
 * reports a valid gadget. Whether the extra fields are visible comes from the diagnostics
 * configuration flag, which is read once composition has finished.
 */
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using System.Windows.Input;
using Aldatro.Common.Configuration;
using Aldatro.Workbench.Diagnostics.Model.ProjectItems;
using Aldatro.Workbench.Diagnostics.PresentationModel.ViewModels.Sections;

namespace Aldatro.Workbench.Diagnostics.PresentationModel.ViewModels.Sections
{
    [Export]
    public class OpenShortTestControlPanelSectionViewModel : DiagnosticsControlPanelGadgetSectionViewModel<OpenShortTestProjectItem>
    {
        [Import]
        private IConfigurationServices configurationServices;

        public bool FieldsVisible { get; private set; } = true;

        protected OpenShortTestControlPanelSectionViewModel()
            : base("Control Panel")
        {
            PerformOpenShortTestCommand = CreateAsyncCommand(OnPerformOpenShortTest, CanPeformTest);
        }

        public ICommand PerformOpenShortTestCommand { get; }

        protected override void OnSubscribeToModel()
        {
            base.OnSubscribeToModel();

            Model.DeviceChanged += OnDeviceChanged;
        }

        protected override void OnUnsubscribeFromModel()
        {
            Model.DeviceChanged -= OnDeviceChanged;

            base.OnUnsubscribeFromModel();
        }

        /// <summary>
        /// Composition fills the imported configurationServices field after the constructor runs,
        /// so the flag is read here. Until then, FieldsVisible keeps its default of true.
        /// </summary>
        protected override void OnCompositionCompleted()
        {
            base.OnCompositionCompleted();

            FieldsVisible = configurationServices.GetModule<DiagnosticsConfiguration>().OpenShortGadgetSelectionEnabler;
        }

        /// <summary>
        /// A device change can alter the result of HasValidGadget, so the command states are
        /// refreshed.
        /// </summary>
        private void OnDeviceChanged(object sender, System.EventArgs eventArgs)
        {
            UpdateCommands();
        }

        private bool CanPeformTest()
        {
            return Model.HasValidGadget();
        }

        private async Task OnPerformOpenShortTest()
        {
            // PerformOpenShortTest is synchronous, so it runs inside a task started by
            // Task.Factory.StartNew, and the command completes when it returns.
            await Task.Factory.StartNew(() => Model.PerformOpenShortTest());
        }
    }
}
