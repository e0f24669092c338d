/*
 * Base of a control panel section that shows and changes which virtual device and which channels a
 * project item's virtual channels component reads. Two commands open dialogs preloaded with the
 * current choice. On confirm, they write the new choice back to the component and raise change
 * notifications for the descriptor texts. Those texts are read fresh from the component on every
 * get.
 */
using System.Linq;
using System.Windows.Input;
using Aldatro.Common;
using Aldatro.Workbench.Framework.Model;
using Aldatro.Workbench.Framework.Model.GadgetModel;
using Aldatro.Workbench.Framework.PresentationModel.GadgetModel.ViewModels.Dialogs;

namespace Aldatro.Workbench.Framework.PresentationModel.ViewModels
{
    /// <summary>
    ///     Base of the control panel sections of documents whose model reads virtual channels: the source device and the channels read from it are chosen here.
    /// </summary>
    public abstract class VirtualChannelsControlPanelSectionViewModelBase<TModel> : SectionViewModelBase<TModel>
        where TModel : class, IVirtualChannelsComponentProjectItem
    {
        protected VirtualChannelsControlPanelSectionViewModelBase()
            : base(null, caption: "Control Panel")
        {
            SelectVirtualDeviceCommand = DelegateCommand.Create(OnSelectVirtualDevice);
            SelectVirtualChannelsCommand = DelegateCommand.Create(OnSelectVirtualChannels);
        }

        public string VirtualDeviceDescriptor => Model.VirtualChannelsComponent.GetVirtualSourceDevice()?.GetDisplayName() ?? "(No device selected)";

        public string VirtualChannelsDescriptor
        {
            get
            {
                var names = Model.VirtualChannelsComponent.GetVirtualSourceChannels().Where(c => c != null).Select(c => c.GetDisplayName()).ToArray();
                // Null channels are left out and the names are joined with commas: for example,
                // channels named A, null and B show as "A, B". When there are no names, the
                // placeholder is shown.
                return names.Any() ? string.Join(", ", names) : "(No channels selected)";
            }
        }

        public ICommand SelectVirtualDeviceCommand { get; private set; }

        public ICommand SelectVirtualChannelsCommand { get; private set; }

        private async void OnSelectVirtualDevice()
        {
            using (var dialogViewModel = ViewModelFactory.CreateViewModel<SelectVirtualDeviceDialogViewModel>())
            {
                dialogViewModel.SelectedVirtualDevice = Model.VirtualChannelsComponent.GetVirtualSourceDevice();
                // Cancelling leaves the component untouched and raises no notifications.
                if (!await DialogServices.ShowDialog(dialogViewModel, null, true))
                {
                    return;
                }

                // Clearing the selection in the dialog passes a null id.
                Model.VirtualChannelsComponent.SelectVirtualSourceDevice(dialogViewModel.SelectedVirtualDevice?.Id);
            }

            NotifyPropertyChanged(nameof(VirtualDeviceDescriptor));
            // The channel text is refreshed as well, so it is read again after the device changes.
            NotifyPropertyChanged(nameof(VirtualChannelsDescriptor));
        }

        private async void OnSelectVirtualChannels()
        {
            var component = Model.VirtualChannelsComponent;
            using (var dialogViewModel = ViewModelFactory.CreateViewModel<SelectVirtualChannelsDialogViewModel>())
            {
                dialogViewModel.VirtualDeviceId = component.VirtualSourceDeviceId;
                dialogViewModel.PreSelectedVirtualChannels = component.GetVirtualSourceChannels().ToArray();
                if (!await DialogServices.ShowDialog(dialogViewModel, null, true))
                {
                    return;
                }

                // Null entries from the dialog are dropped before their ids are taken.
                var selectedIds = dialogViewModel.SelectedVirtualChannels.Where(c => c != null).Select(c => c.Id).ToArray();
                // Unsubscribes from channels that are no longer selected. The list is copied
                // first, so unsubscribing doesn't change a sequence that is still being
                // enumerated. For example, with channels 1 and 2 subscribed and 2 and 3 selected,
                // channel 1 is unsubscribed and setup then runs for 2 and 3.
                foreach (var channelId in component.SubscribedVirtualChannels.Select(c => c.VirtualSourceChannelId).Except(selectedIds).ToArray())
                {
                    component.UnsubscribeFromVirtualChannel(channelId);
                }

                foreach (var channelId in selectedIds)
                {
                    // Setup runs for every selected channel, including channels that were already
                    // subscribed.
                    Model.SetupVirtualSources(component.VirtualSourceDeviceId, channelId);
                }
            }

            NotifyPropertyChanged(nameof(VirtualChannelsDescriptor));
        }
    }
}
