/*
 * Control panel section for a recorder channel item, showing and editing which virtual source
 * device and channel feed it. The two descriptor properties appear as browsable fields. A browse
 * click arrives through IPresentableBrowseCallback.NotifyBrowse and goes to OnBrowse, which uses
 * the "device" or "channel" parameter to open a selection dialog and writes the choice back to the
 * model's VirtualChannelComponent. On subscribe, a channel with no device is defaulted to the
 * gadget's first device. After that, change events from the component refresh the descriptors.
 */
using System.Collections;
using System.ComponentModel.Composition;
using System.Linq;

using Aldatro.Common.PresentationModel.ViewModels;
using Aldatro.Workbench.Framework.Model.GadgetModel;
using Aldatro.Workbench.Framework.PresentationModel.GadgetModel.ViewModels.Dialogs;
using Aldatro.Workbench.GadgetManager.Model.ProjectItems;

namespace Aldatro.Workbench.GadgetManager.PresentationModel.ViewModels
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class RecorderChannelControlPanelSectionViewModel :
        GadgetManagerSectionViewModelBase<RecorderChannelProjectItem>,
        IPresentableBrowseCallback
    {
        public RecorderChannelControlPanelSectionViewModel()
            : base(null, null, "Control Panel")
        {
        }

        /// <summary>
        /// BrowseParameter "device" must match the case label in OnBrowse, or browsing this field
        /// does nothing.
        /// </summary>
        [PresentableProperty("Device", 0, Usage = PresentableUsage.Browsable, BrowseParameter = "device")]
        public string VirtualDeviceDescriptor
        {
            // Falls back in three steps. A resolved device shows its display name. An id that no
            // longer resolves shows a message containing that id. No id at all shows a
            // placeholder.
            get
            {
                var device = Model.VirtualChannelComponent.GetVirtualSourceDevice();
                if (device != null)
                {
                    return device.GetDisplayName();
                }

                if (Model.VirtualChannelComponent.VirtualSourceDeviceId != null)
                {
                    return $"Selected device not available ({Model.VirtualChannelComponent.VirtualSourceDeviceId})";
                }

                return "(No device selected)";
            }
        }

        /// <summary>
        /// The extra "channel" argument matches the key that ChannelFields passes to
        /// GetPresentablePropertyViewModels.
        /// </summary>
        [PresentableProperty("Channel", 0, "channel", Usage = PresentableUsage.Browsable, BrowseParameter = "channel")]
        public string VirtualChannelDescriptor
        {
            get
            {
                var channel = Model.VirtualChannelComponent.GetVirtualSourceChannel();
                if (channel != null)
                {
                    return channel.GetDisplayName();
                }

                if (Model.VirtualChannelComponent.VirtualSourceChannelId != null)
                {
                    return $"Selected channel not available ({Model.VirtualChannelComponent.VirtualSourceChannelId})";
                }

                return "(No channel selected)";
            }
        }

        /// <summary>
        /// Collects the presentable property view models registered under the "channel" key, such
        /// as VirtualChannelDescriptor.
        /// </summary>
        public IEnumerable ChannelFields =>
            GetPresentablePropertyViewModels("channel");

        protected override void OnSubscribeToModel()
        {
            base.OnSubscribeToModel();

            // The default is chosen before the handlers are attached, so this selection does not
            // fire OnVirtualSourceDeviceChanged. If the gadget has no devices, the id stays null
            // and the placeholder text is shown.
            if (Model.VirtualChannelComponent.VirtualSourceDeviceId == null)
            {
                var device = Model.ParentItem.Gadget.Devices.FirstOrDefault();
                if (device != null)
                {
                    Model.VirtualChannelComponent.SelectVirtualSourceDevice(device.Id);
                }
            }

            Model.VirtualChannelComponent.VirtualSourceDeviceChanged += OnVirtualSourceDeviceChanged;
            Model.VirtualChannelComponent.VirtualSourceChannelChanged += OnVirtualSourceChannelChanged;
        }

        protected override void OnUnsubscribeFromModel()
        {
            Model.VirtualChannelComponent.VirtualSourceDeviceChanged -= OnVirtualSourceDeviceChanged;
            Model.VirtualChannelComponent.VirtualSourceChannelChanged -= OnVirtualSourceChannelChanged;

            base.OnUnsubscribeFromModel();
        }

        /// <summary>
        /// A string parameter other than "device" or "channel" is ignored, and a null parameter
        /// falls through the switch. A non-string parameter throws InvalidCastException at the
        /// cast. The method is virtual so derived sections can handle more parameters.
        /// </summary>
        protected virtual void OnBrowse(object parameter)
        {
            switch ((string)parameter)
            {
                case "device":
                    OnSelectVirtualDevice();
                    break;

                case "channel":
                    OnSelectVirtualChannel();
                    break;
            }
        }

        /// <summary>
        /// Opens the device picker preselected with the current device. On OK it writes the choice
        /// back; on cancel the model is left unchanged.
        /// </summary>
        private async void OnSelectVirtualDevice()
        {
            using (var dialogViewModel = ViewModelFactory.CreateViewModel<SelectVirtualDeviceDialogViewModel>())
            {
                dialogViewModel.SelectableDeviceFilter =
                    device =>
                    {
                        // Excludes a device whose Id equals the recorder's own Id, so the recorder
                        // cannot be picked as its own source.
                        if (device.Id == Model.Recorder.Id)
                        {
                            return false;
                        }

                        return true;
                    };

                dialogViewModel.SelectedVirtualDevice =
                    Model.VirtualChannelComponent.GetVirtualSourceDevice();

                var ok =
                    await DialogServices.ShowDialog(
                        dialogViewModel,
                        null,
                        true,
                        false,
                        "OK");

                if (!ok)
                {
                    return;
                }

                // A cleared selection passes a null id through the null-conditional, which removes
                // the device. The descriptor is then notified explicitly, in addition to any
                // change event the component raises.
                Model.VirtualChannelComponent.SelectVirtualSourceDevice(dialogViewModel.SelectedVirtualDevice?.Id);
                NotifyPropertyChanged(nameof(VirtualDeviceDescriptor));
            }
        }

        private async void OnSelectVirtualChannel()
        {
            using (var dialogViewModel = ViewModelFactory.CreateViewModel<SelectVirtualChannelDialogViewModel>())
            {
                // The dialog receives the currently selected device id along with the current
                // channel.
                dialogViewModel.VirtualDeviceId =
                    Model.VirtualChannelComponent.VirtualSourceDeviceId;

                dialogViewModel.SelectedVirtualChannel =
                    Model.VirtualChannelComponent.GetVirtualSourceChannel();


                var ok =
                    await DialogServices.ShowDialog(
                        dialogViewModel,
                        null,
                        true,
                        false,
                        "OK");

                if (!ok)
                {
                    return;
                }

                // As with the device, an empty selection passes null and clears the channel.
                Model.VirtualChannelComponent.SelectVirtualSourceChannel(dialogViewModel.SelectedVirtualChannel?.Id);
                NotifyPropertyChanged(nameof(VirtualChannelDescriptor));
            }
        }

        /// <summary>
        /// Both descriptors are refreshed, since a device change also leaves the previous channel
        /// text stale.
        /// </summary>
        private void OnVirtualSourceDeviceChanged(object sender, System.EventArgs e)
        {
            NotifyPropertyChanged(nameof(VirtualDeviceDescriptor));
            NotifyPropertyChanged(nameof(VirtualChannelDescriptor));
        }

        private void OnVirtualSourceChannelChanged(object sender, System.EventArgs e)
        {
            NotifyPropertyChanged(nameof(VirtualChannelDescriptor));
        }


        #region IPresentableBrowseCallback Members

        /// <summary>
        /// Explicit interface implementation; it forwards to the virtual OnBrowse so subclasses can
        /// override the handling.
        /// </summary>
        void IPresentableBrowseCallback.NotifyBrowse(object parameter)
        {
            OnBrowse(parameter);
        }

        #endregion
    }
}
