/*
 * Represents one virtual gadget in the project tree and builds its child items: virtual devices,
 * recorders and recorder channels. After a gadget is selected on the model,
 * CreateVirtualDevicesForAllZForceDevices mirrors each of the gadget's devices as a virtual device
 * item. It then creates one recorder, with a channel for each output of every non-recorder device.
 * The context menu offers dialog-driven creation of a single device or recorder, and each is
 * created only when its dialog is confirmed.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using Aldatro.Common.Model;
using Aldatro.Workbench.Framework.PresentationModel;
using Aldatro.Workbench.Framework.PresentationModel.ViewModels;
using Aldatro.Workbench.Framework.PresentationModel.ViewModels.ContextMenu;

using Aldatro.Workbench.GadgetManager.Model.ProjectItems;

namespace Aldatro.Workbench.GadgetManager.PresentationModel.ViewModels
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal class VirtualZForceGadgetProjectItemViewModel :
        GadgetManagerProjectItemViewModelBase<VirtualZForceGadgetProjectItem>
    {
        #region Inner types

        /// <summary>
        /// Registers this view model under the "virtal-gadget-item" type id, the same string
        /// GadgetManagerProjectViewModel passes when it creates a virtual gadget.
        /// </summary>
        [Export(typeof(IProjectItemViewModelFactory))]
        private class Factory : ProjectItemViewModelFactoryBase<VirtualZForceGadgetProjectItemViewModel>
        {
            public Factory()
                : base("virtal-gadget-item")
            {
            }
        }
        #endregion

        #region Methods

        public override Uri SmallIconUri
        {
            get { return CreatePackUri("Assets/Images/gadget.small.png"); }
        }

        /// <summary>
        /// Returns without creating anything when the model yields no gadget. Each device item is
        /// named from the device's type and index, so type T with index 2 becomes "T 2", and is
        /// bound to that type and index. The recorder step runs after the loop and reads
        /// Model.Devices.
        /// </summary>
        internal void CreateVirtualDevicesForAllZForceDevices()
        {

            var gadget = Model.GetZForceGadget();

            if (gadget == null)
            {
                return;
            }

            foreach (var zforceDevice in gadget.Devices)
            {
                var name = $"{zforceDevice.DeviceType} {zforceDevice.DeviceIndex}";
                var deviceItemViewModel = (VirtualZForceDeviceProjectItemViewModel)
                    CreateProjectItemAndViewModel("virtual-device-item", name);

                deviceItemViewModel.Model.SelectDevice(zforceDevice.DeviceType, zforceDevice.DeviceIndex, false);
            }

            CreateRecorderAndChannelsForAllZForceDevices();

        }

        protected override IDocumentViewModel CreateDocumentViewModel()
        {
            return CreateDocumentViewModel<VirtualZForceGadgetDocumentViewModel>();
        }

        protected override void OnPopulateContextMenu(IContextMenuBuilder contextMenu)
        {
            base.OnPopulateContextMenu(contextMenu);
            contextMenu.ForCategory("add", cat =>
            {
                cat.AddMenuItem("Add", subMenu =>
                                      {
                                          subMenu.AddAsyncMenuItem("New Virtual zForce Device", OnCreateDevice)
                                              .AddAsyncMenuItem("New Recorder", OnCreateRecorder)
                                              .AddMenuItem("Existing Device", OnAddExistingDevice);
                                      });

            });
        }

        private async System.Threading.Tasks.Task OnCreateDevice()
        {
            // The using block disposes the dialog view model whether the dialog is confirmed or
            // cancelled; only a confirmed dialog creates a device item, named from the dialog's
            // Name.
            using (var dialogViewModel = ViewModelFactory.CreateViewModel<CreateVirtualZForceDeviceDialogViewModel>())
            {
                var ok = await DialogServices.ShowDialog(dialogViewModel, "Device Settings");

                if (!ok)
                {
                    return;
                }

                CreateProjectItemAndViewModel("virtual-device-item", dialogViewModel.Name);
            }
        }

        private async System.Threading.Tasks.Task OnCreateRecorder()
        {
            // Suggests a name from the first device's Description: "Front" gives "Front Recorder",
            // while no device or a blank description leaves "Recorder". The user may change it
            // before confirming.
            var deviceName = Model.Devices.FirstOrDefault()?.Description;
            using (var dialogViewModel = ViewModelFactory.CreateViewModel<CreateRecorderDialogViewModel>())
            {
                var defaultName = "Recorder";
                if (!string.IsNullOrWhiteSpace(deviceName))
                {
                    defaultName = deviceName + " " + defaultName;
                }

                dialogViewModel.Name = defaultName;

                var ok = await DialogServices.ShowDialog(dialogViewModel, "Recorder Settings");

                if (!ok)
                {
                    return;
                }

                CreateProjectItemAndViewModel("recorder-item", dialogViewModel.Name);
            }

        }

        /// <summary>
        /// Creates one recorder, named after the gadget ("G" gives "G Recorder", a blank name gives
        /// "Recorder"), and a channel item under it for every output of every non-recorder device.
        /// </summary>
        private void CreateRecorderAndChannelsForAllZForceDevices()
        {
            var name = "Recorder";

            if (!string.IsNullOrWhiteSpace(Model.Name))
            {
                name = Model.Name + " Recorder";
            }

            var recorderItemViewModel = CreateProjectItemAndViewModel("recorder-item", name);
            var recorderElement = (RecorderProjectItem)recorderItemViewModel.Model;

            // Recorder items are excluded, so a recorder's outputs never become channel sources;
            // the query is lazy and is enumerated again by each Count() call below.
            var availableForRecording = Model.Devices.Where(d => !(d is RecorderProjectItem));

            foreach (var device in availableForRecording)
            {
                foreach (var channel in device.Outputs)
                {
                    // Device names prefix channel names only when more than one device is
                    // available: outputs X of devices A and B become "A X" and "B X", while the
                    // output of a lone device stays "X".
                    var channelName = availableForRecording.Count() > 1 ? device.Name + " " + channel.Name : channel.Name;
                    // The channel item is created with the recorder as its parent. Its view model
                    // is attached under the recorder view model, and its source is then set by
                    // device id and channel id.
                    var channelItem = (RecorderChannelProjectItem)ProjectItemServices.CreateProjectItem(
                        "recorder-channel-item",
                        channelName,
                        recorderElement.Project,
                        recorderElement);

                    var channelViewModel = ProjectItemViewModelServices.CreateProjectItemViewModel(channelItem.TypeId, channelItem, recorderItemViewModel);

                    recorderItemViewModel.AddChildNodeViewModel(channelViewModel);
                    channelItem.VirtualChannelComponent.SelectVirtualSourceDevice(device.Id);
                    channelItem.VirtualChannelComponent.SelectVirtualSourceChannel(channel.Id);
                }
            }

            // The recorder node is left collapsed, and NotifyChange is raised once after all
            // channels are added.
            recorderItemViewModel.IsExpanded = false;
            NotifyChange();

        }

        private void OnAddExistingDevice()
        {

        }
        #endregion


    }
}
