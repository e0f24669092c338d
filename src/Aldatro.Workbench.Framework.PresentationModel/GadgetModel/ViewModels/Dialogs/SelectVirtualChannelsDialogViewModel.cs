/*
 * Drives a multi-choice dialog that lists the output channels of one virtual device, with no
 * "(None)" row. Each row carries its own IsSelected flag, which starts from whether its channel
 * appears in PreSelectedVirtualChannels; the selection is read back by filtering rows on that
 * flag. The list is rebuilt from scratch when view services become available, when
 * PreSelectedVirtualChannels is assigned and when ShowAllChannels changes. Filtering follows the
 * same mask-and-predicate rules as the single-channel dialog. The ShowAllChannels choice uses the
 * same store key as that dialog, so the two share one setting.
 */
using System;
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
    public class SelectVirtualChannelsDialogViewModel : DialogViewModelBase
    {
        private readonly ObservableCollection<SelectableVirtualChannelViewModel> selectableChannelViewModels
            = new ObservableCollection<SelectableVirtualChannelViewModel>();

        [Import]
        private IVirtualGadgetServices virtualGadgetServices;
        [Import]
        private IApplicationStoreServices applicationStoreServices;

        private bool showAllChannels = false;
        private System.Collections.Generic.IEnumerable<IVirtualChannel> preSelectedVirtualChannels;

        public SelectVirtualChannelsDialogViewModel()
            : base("Select Virtual Channels")
        {
        }

        public string VirtualDeviceId { get; set; }

        public ChannelDataType? AllowedChannelTypes { get; set; }

        public bool ShowAllChannels
        {
            get { return this.showAllChannels; }
            set { this.SetPropertyBackingField(ref this.showAllChannels, value, this.OnShowAllChannelsChanged); }
        }

        public bool HasFilteredChannels
        {
            // Compares the count of all outputs with the count that pass the filter. An unknown
            // device id gives 0 vs 0, so false.
            get { return this.GetAvailableChannels(true).Count() != this.GetAvailableChannels(false).Count(); }
        }

        public Func<IVirtualChannel, bool> SelectableChannelFilter { get; set; }

        /// <summary>
        /// Evaluated lazily, so each enumeration reflects the IsSelected flags at that moment.
        /// </summary>
        public System.Collections.Generic.IEnumerable<IVirtualChannel> SelectedVirtualChannels
        {
            get
            {
                return this.SelectableChannelViewModels
                    .Where(s => s.IsSelected)
                        .Select(m => m?.Model);
            }
        }

        public System.Collections.Generic.IEnumerable<SelectableVirtualChannelViewModel> SelectedChannelsViewModels
        {
            get
            {
                return this.SelectableChannelViewModels.Where(s => s.IsSelected);
            }
        }

        public System.Collections.Generic.IEnumerable<SelectableVirtualChannelViewModel> SelectableChannelViewModels
        {
            get { return this.selectableChannelViewModels; }
        }

        /// <summary>
        /// Assigning rebuilds the list. Because the rows are recreated, selections made on the old
        /// rows are replaced by membership in the new value.
        /// </summary>
        public System.Collections.Generic.IEnumerable<IVirtualChannel> PreSelectedVirtualChannels
        {
            get { return this.preSelectedVirtualChannels; }
            set
            {
                this.preSelectedVirtualChannels = value;
                this.UpdateSelectableChannels();
            }
        }

        protected override void OnCompositionCompleted()
        {
            bool temp;
            this.applicationStoreServices.TryGetValue(out temp, "showAllChannels");
            // Sets the field directly, so the change callback does not store the value and rebuild
            // before view services exist.
            this.showAllChannels = temp;

            base.OnCompositionCompleted();
        }

        protected override async void OnViewServicesAvailable()
        {
            base.OnViewServicesAvailable();

            // Rebuilds even if PreSelectedVirtualChannels already did, so the rows reflect the
            // device lookup at display time.
            await this.UpdateSelectableChannels();
        }

        private System.Threading.Tasks.Task CreateAndAddSelectableChannel(IVirtualChannel channel, bool isSelected)
        {
            // Computed even when ShowAllChannels is on, so rows the filter would normally hide can
            // be marked.
            bool isFilteredByDefault = !this.ShouldChannelBeIncluded(channel);
            return this.InvokeOnUIThread(() =>
            {
                this.selectableChannelViewModels.Add(
                    new SelectableVirtualChannelViewModel(
                        channel, isFilteredByDefault, isSelected));
            });
        }

        private System.Threading.Tasks.Task UpdateSelectableChannels()
        {
            return this.InvokeOnUIThread(() =>
            {
                // Clears every row; unlike the single-choice dialog, there is no null row to keep.
                while (this.selectableChannelViewModels.Count > 0)
                {
                    this.selectableChannelViewModels.RemoveAt(0);
                }

                foreach (var virtualChannel in this.GetAvailableChannels(this.ShowAllChannels))
                {
                    // Compares by reference, and a null PreSelectedVirtualChannels leaves every
                    // row unselected. Toggling ShowAllChannels also rebuilds through here, so
                    // selection reverts to the preselected set.
                    bool isSelected = this.preSelectedVirtualChannels?.Any(c => c == virtualChannel) ?? false;
                    this.CreateAndAddSelectableChannel(virtualChannel, isSelected);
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

            System.Collections.Generic.IEnumerable<IVirtualChannel> channels = virtualDevice.Outputs;
            if (!ignoreFilter)
            {
                channels = channels.Where(this.ShouldChannelBeIncluded);
            }
            return channels.ToArray();
        }

        private void OnShowAllChannelsChanged()
        {
            this.applicationStoreServices.SetValue("showAllChannels", this.ShowAllChannels);
            this.UpdateSelectableChannels();
        }

        /// <summary>
        /// Same rules as the single-channel dialog. A null channel passes, and with no mask
        /// everything passes without running the predicate. Under a mask, a missing DataType fails.
        /// Otherwise all of the type's bits must be in the mask, and then the predicate, if set,
        /// decides.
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

            if (!this.AllowedChannelTypes.Value.HasFlag(virtualChannel.DataType.Value))
            {
                return false;
            }

            bool? passesCheck = this.SelectableChannelFilter?.Invoke(virtualChannel);
            return passesCheck == null || passesCheck.Value;
        }

        public class SelectableVirtualChannelViewModel
            : ViewModelBase<IVirtualChannel>
        {
            public SelectableVirtualChannelViewModel(IVirtualChannel channel,
                bool isFilteredByDefault, bool isSelected)
                : base(channel)
            {
                this.IsFilteredByDefault = isFilteredByDefault;
                this.IsSelected = isSelected;
            }

            public bool IsFilteredByDefault { get; }

            /// <summary>
            /// Plain settable flag that SelectedVirtualChannels and SelectedChannelsViewModels read
            /// directly.
            /// </summary>
            public bool IsSelected { get; set; }

            public string Name
            {
                get { return this.Model == null ? "(None)" : this.Model.GetDisplayName(); }
            }
        }
    }
}
