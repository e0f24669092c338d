/*
 * Base for control panel sections whose model has a VirtualChannelComponent; it adds a read-only
 * Device field with a browse button. A browse request arrives through
 * IPresentableBrowseCallback.NotifyBrowse and goes to OnBrowse. For the "device" parameter,
 * OnBrowse opens a selection dialog whose choice is written back to the component. The section
 * also listens for the component's VirtualSourceDeviceChanged event and passes it to an
 * overridable hook, so derived sections can refresh.
 */
using Aldatro.Common.PresentationModel.ViewModels;
using Aldatro.Workbench.Diagnostics.Model.ProjectItems;
using Aldatro.Workbench.Framework.Model.GadgetModel;
using Aldatro.Workbench.Framework.PresentationModel.GadgetModel.ViewModels.Dialogs;
using Aldatro.Workbench.Framework.PresentationModel.ViewModels;

namespace Aldatro.Workbench.Diagnostics.PresentationModel.ViewModels.Sections
{
    public abstract class DiagnosticsControlPanelDeviceSectionViewModel<TModel> : SectionViewModelBase<TModel>,
        IPresentableBrowseCallback
        where TModel : class, IDiagnosticsProjectItem
    {
        protected DiagnosticsControlPanelDeviceSectionViewModel(string caption)
            : base(null, null, caption)
        {
        }

        /// <summary>
        /// BrowseParameter "device" is the value OnBrowse checks for, so the two strings must
        /// match.
        /// </summary>
        [PresentableProperty("Device", 0, "", Usage = PresentableUsage.Read | PresentableUsage.Browse, BrowseParameter = "device")]
        public string VirtualDeviceDescriptor
        {
            get
            {
                // There are three cases. A device that resolves shows its display name. A stored
                // id with no matching device shows that id. No id at all shows a placeholder.
                var virtualDevice = Model.VirtualChannelComponent.GetVirtualSourceDevice();

                if (virtualDevice != null)
                {
                    return virtualDevice.GetDisplayName();
                }

                if (Model.VirtualChannelComponent.VirtualSourceDeviceId != null)
                {
                    return "Selected device not available (" + Model.VirtualChannelComponent.VirtualSourceDeviceId + ")";
                }

                return "(No device selected)";
            }
        }

        /// <summary>
        /// Subscribing here and unsubscribing in OnUnsubscribeFromModel use the same handler, so
        /// the event is removed cleanly.
        /// </summary>
        protected override void OnSubscribeToModel()
        {
            base.OnSubscribeToModel();

            Model.VirtualChannelComponent.VirtualSourceDeviceChanged += OnVirtualSourceDeviceChanged;
        }

        protected override void OnUnsubscribeFromModel()
        {
            Model.VirtualChannelComponent.VirtualSourceDeviceChanged -= OnVirtualSourceDeviceChanged;

            base.OnUnsubscribeFromModel();
        }

        /// <summary>
        /// Empty hook that derived sections override, for example to check their command states
        /// again.
        /// </summary>
        protected virtual void OnVirtualSourceDeviceChanged()
        {
        }

        protected virtual void OnBrowse(object parameter)
        {
            var name = (string)parameter;

            if (name == "device")
            {
                OnSelectVirtualDevice();
            }
        }

        private async void OnSelectVirtualDevice()
        {
            using (var dialogViewModel = ViewModelFactory.CreateViewModel<SelectVirtualDeviceDialogViewModel>())
            {
                // Preselects the current device. A cancelled dialog leaves the selection
                // unchanged, while confirming with no device selected passes a null id.
                dialogViewModel.SelectedVirtualDevice = Model.VirtualChannelComponent.GetVirtualSourceDevice();

                if (!await DialogServices.ShowDialog(dialogViewModel))
                {
                    return;
                }

                Model.VirtualChannelComponent.SelectVirtualSourceDevice(
                    dialogViewModel.SelectedVirtualDevice?.Id);

                // The descriptor has no backing field, so its change is raised by hand for
                // bindings.
                NotifyPropertyChanged("VirtualDeviceDescriptor");
            }
        }

        private void OnVirtualSourceDeviceChanged(object sender, System.EventArgs e)
        {
            OnVirtualSourceDeviceChanged();
        }

        void IPresentableBrowseCallback.NotifyBrowse(object parameter)
        {
            OnBrowse(parameter);
        }
    }
}
