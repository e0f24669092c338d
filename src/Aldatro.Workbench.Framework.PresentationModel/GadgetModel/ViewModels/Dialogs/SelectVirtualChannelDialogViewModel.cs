/*
 * Drives a single-choice dialog that lists the output channels of one virtual device, with a
 * "(None)" entry kept at index 0. When view services become available, the null entry is added
 * first. The remaining rows are then rebuilt from the device's outputs: all of them, or only those
 * that pass the type mask and optional predicate, depending on ShowAllChannels.
 * SelectedVirtualChannel and SelectedChannelViewModel update each other through their change
 * callbacks, so picking a row sets the channel and setting the channel picks the matching row. The
 * ShowAllChannels choice is saved in the application store and read back at composition.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using Aldatro.Common;
using Aldatro.Common.Model;
using Aldatro.Common.PresentationModel.ViewModels;
using Aldatro.Common.Storage;
using Aldatro.Workbench.Framework.Model.GadgetModel;
using Aldatro.Workbench.Framework.Model.GadgetModel.Services;

namespace Aldatro.Workbench.Framework.PresentationModel.GadgetModel.ViewModels.Dialogs
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class SelectVirtualChannelDialogViewModel : DialogViewModelBase
    {
        /// <summary>
        /// Index 0 holds the null "(None)" entry for the dialog's lifetime, and rebuilds replace
        /// only the entries after it.
        /// </summary>
        private readonly ObservableCollection<SelectableVirtualChannelViewModel> selectableChannelViewModels
            = new ObservableCollection<SelectableVirtualChannelViewModel>();

        private IVirtualChannel selectedVirtualChannel;
        private SelectableVirtualChannelViewModel selectedChannelViewModel;

        [Import]
        private IVirtualGadgetServices virtualGadgetServices;
        [Import]
        private IApplicationStoreServices applicationStoreServices;

        private bool showAllChannels = false;

        public SelectVirtualChannelDialogViewModel()
            : base("Select Virtual Channel")
        {
        }

        /// <summary>
        /// Looked up again on every rebuild and on every HasFilteredChannels read. An id with no
        /// matching device leaves only the "(None)" row.
        /// </summary>
        public string VirtualDeviceId { get; set; }

        /// <summary>
        /// Flags mask. When it is null, neither the type check nor SelectableChannelFilter is
        /// applied.
        /// </summary>
        public ChannelDataType? AllowedChannelTypes { get; set; }

        public bool ShowAllChannels
        {
            get { return this.showAllChannels; }
            set { this.SetPropertyBackingField(ref this.showAllChannels, value, this.OnShowAllChannelsChanged); }
        }

        /// <summary>
        /// True when the filter hides at least one output. For example, 5 outputs of which 3 pass
        /// gives 5 != 3, so true; an unknown device gives 0 vs 0, so false.
        /// </summary>
        public bool HasFilteredChannels
        {
            get { return this.GetAvailableChannels(true).Count() != this.GetAvailableChannels(false).Count(); }
        }

        /// <summary>
        /// Consulted only for channels that already fit AllowedChannelTypes; a null filter accepts
        /// them.
        /// </summary>
        public Func<IVirtualChannel, bool> SelectableChannelFilter { get; set; }

        public IVirtualChannel SelectedVirtualChannel
        {
            get { return this.selectedVirtualChannel; }
            set { this.SetPropertyBackingField(ref this.selectedVirtualChannel, value, this.OnSelectedChannelChanged); }
        }

        public SelectableVirtualChannelViewModel SelectedChannelViewModel
        {
            get { return this.selectedChannelViewModel; }
            set { this.SetPropertyBackingField(ref this.selectedChannelViewModel, value, this.OnSelectedChannelViewModelChangedChanged); }
        }

        public IEnumerable<SelectableVirtualChannelViewModel> SelectableChannelViewModels
        {
            get { return this.selectableChannelViewModels; }
        }

        protected override void OnCompositionCompleted()
        {
            bool temp;
            // Writes the field rather than ShowAllChannels, so the change callback does not store
            // the value back or rebuild the list before view services exist.
            this.applicationStoreServices.TryGetValue(out temp, "showAllChannels");
            this.showAllChannels = temp;

            base.OnCompositionCompleted();
        }

        protected override async void OnViewServicesAvailable()
        {
            base.OnViewServicesAvailable();

            // Awaited before the rebuild so the null entry lands at index 0, the slot
            // UpdateSelectableChannels keeps.
            await this.CreateAndAddSelectableChannel(null);

            await this.UpdateSelectableChannels();
            // Runs after the rebuild so a SelectedVirtualChannel assigned earlier can find its
            // row.
            await this.UpdateSelectedChannelViewModel();
        }

        private System.Threading.Tasks.Task CreateAndAddSelectableChannel(IVirtualChannel channel)
        {
            // Computed even when ShowAllChannels shows everything, so the view can mark rows the
            // filter would hide; the null row is never marked.
            bool isFilteredByDefault = !this.ShouldChannelBeIncluded(channel);
            return this.InvokeOnUIThread(() =>
            {
                this.selectableChannelViewModels.Add(
                    new SelectableVirtualChannelViewModel(channel, isFilteredByDefault));
            });
        }

        private System.Threading.Tasks.Task UpdateSelectableChannels()
        {
            return this.InvokeOnUIThread(() =>
            {
                // Removes every row after "(None)", one at a time.
                while (this.selectableChannelViewModels.Count > 1)
                {
                    this.selectableChannelViewModels.RemoveAt(1);
                }

                foreach (var virtualChannel in this.GetAvailableChannels(this.ShowAllChannels))
                {
                    this.CreateAndAddSelectableChannel(virtualChannel);
                }
            });
        }

        private IVirtualChannel[] GetAvailableChannels(bool ignoreFilter)
        {
            var virtualDevice = this.virtualGadgetServices.FindVirtualDeviceById(this.VirtualDeviceId);
            if (virtualDevice == null)
            {
                return new IVirtualChannel[] { };
            }

            IEnumerable<IVirtualChannel> channels = virtualDevice.Outputs;
            if (!ignoreFilter)
            {
                channels = channels.Where(this.ShouldChannelBeIncluded);
            }
            return channels.ToArray();
        }

        private void OnSelectedChannelViewModelChangedChanged()
        {
            // Both a null row view-model and the "(None)" row give a null channel.
            this.SelectedVirtualChannel = this.SelectedChannelViewModel?.Model;
        }

        private void OnSelectedChannelChanged()
        {
            this.UpdateSelectedChannelViewModel();
        }

        private void OnShowAllChannelsChanged()
        {
            this.applicationStoreServices.SetValue("showAllChannels", this.ShowAllChannels);
            this.UpdateSelectableChannels();
        }

        /// <summary>
        /// Checks run in order. A null channel (the "(None)" row) passes. With no mask everything
        /// passes, without running the predicate. Under a mask, a channel with no DataType fails.
        /// Otherwise its type must fit the mask, and then the predicate, if set, decides.
        /// </summary>
        private bool ShouldChannelBeIncluded(IVirtualChannel virtualChannel)
        {
            if (virtualChannel == null)
            {
                return true;
            }

            if (this.AllowedChannelTypes == null)
            {
                return true;
            }

            if (virtualChannel.DataType == null)
            {
                return false;
            }

            // HasFlag requires every bit of the channel's type to be set in the mask: with mask
            // A|B, type A passes and type A|C fails.
            if (!this.AllowedChannelTypes.Value.HasFlag(virtualChannel.DataType.Value))
            {
                return false;
            }

            bool? passesCheck = this.SelectableChannelFilter?.Invoke(virtualChannel);
            return passesCheck == null || passesCheck.Value;
        }

        private System.Threading.Tasks.Task UpdateSelectedChannelViewModel()
        {
            return this.InvokeOnUIThread(() =>
            {
                // Matches rows by reference. A null SelectedVirtualChannel matches the "(None)"
                // row, and a channel not in the list gives a null row view-model.
                this.SelectedChannelViewModel = this.selectableChannelViewModels.FirstOrDefault(
                    vm => vm.Model == this.SelectedVirtualChannel);
            });
        }

        public class SelectableVirtualChannelViewModel
            : ViewModelBase<IVirtualChannel>
        {
            public SelectableVirtualChannelViewModel(IVirtualChannel channel, bool isFilteredByDefault)
                : base(channel)
            {
                this.IsFilteredByDefault = isFilteredByDefault;
            }

            public bool IsFilteredByDefault { get; }

            public string Name
            {
                get { return this.Model == null ? "(None)" : Model.GetDisplayName(); }
            }
        }
    }
}
