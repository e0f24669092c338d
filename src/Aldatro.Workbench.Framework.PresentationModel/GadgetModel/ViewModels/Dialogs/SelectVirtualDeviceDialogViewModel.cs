/*
 * Drives a single-choice dialog that lists every device of every virtual gadget, with a "(None)"
 * entry kept at index 0. It follows the same pattern as the channel dialog, with two differences.
 * Filtering uses only SelectableDeviceFilter, and mapping the selected device to a row first
 * checks that the device is currently offered, falling back to "(None)" if not. Changing
 * ShowAllDevices stores the flag, rebuilds the rows and restores the previous device before
 * remapping it. SelectedVirtualDevice and SelectedDeviceViewModel update each other through their
 * change callbacks.
 */
using System;
using System.Collections;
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
    public class SelectVirtualDeviceDialogViewModel : DialogViewModelBase
    {
        /// <summary>
        /// Index 0 holds the null "(None)" entry for the dialog's lifetime.
        /// </summary>
        private readonly ObservableCollection<SelectableVirtualDeviceViewModel> selectableDeviceViewModels
            = new ObservableCollection<SelectableVirtualDeviceViewModel>();

        private IVirtualDevice selectedVirtualDevice;
        private SelectableVirtualDeviceViewModel selectedDeviceViewModel;
        private bool showAllDevices = false;

        [Import]
        private IVirtualGadgetServices virtualGadgetServices;
        [Import]
        private IApplicationStoreServices applicationStoreServices;

        public SelectVirtualDeviceDialogViewModel()
            : base("Select Virtual Device")
        {
        }

        public bool ShowAllDevices
        {
            get { return this.showAllDevices; }
            set { this.SetPropertyBackingField(ref this.showAllDevices, value, this.OnShowAllDevicesChanged); }
        }

        public IVirtualDevice SelectedVirtualDevice
        {
            get
            {
                return this.selectedVirtualDevice;
            }
            set { this.SetPropertyBackingField(ref this.selectedVirtualDevice, value, this.OnSelectedDeviceChanged); }
        }

        public Func<IVirtualDevice, bool> SelectableDeviceFilter { get; set; }

        /// <summary>
        /// Compares all devices with those that pass SelectableDeviceFilter. With no filter set,
        /// the counts match and this is false.
        /// </summary>
        public bool HasFilteredDevices => this.GetAvailableDevices(true).Count() != this.GetAvailableDevices(false).Count();

        public SelectableVirtualDeviceViewModel SelectedDeviceViewModel
        {
            get { return this.selectedDeviceViewModel; }
            set
            {
                this.SetPropertyBackingField(ref this.selectedDeviceViewModel, value, this.OnSelectedDeviceViewModelChangedChanged);
            }
        }

        public IEnumerable<SelectableVirtualDeviceViewModel> SelectableDeviceViewModels
        {
            get { return this.selectableDeviceViewModels; }
        }

        protected override void OnCompositionCompleted()
        {
            bool temp;
            this.applicationStoreServices.TryGetValue(out temp, "showAllDevices");
            // Writes the field so the callback, which stores the flag and rebuilds, does not run
            // during composition.
            this.showAllDevices = temp;

            base.OnCompositionCompleted();
        }

        protected override async void OnViewServicesAvailable()
        {
            base.OnViewServicesAvailable();

            // Added first so it sits at index 0, the slot UpdateSelectableDevices keeps.
            await this.CreateAndAddSelectableDevice(null);

            await this.UpdateSelectableDevices();
            await this.UpdateSelectedDeviceViewModel();
        }

        private System.Threading.Tasks.Task CreateAndAddSelectableDevice(IVirtualDevice device)
        {
            // Set from the filter even when all devices are shown, so the view can mark rows that
            // are normally hidden.
            bool isFilteredByDefault = !this.ShouldDeviceBeIncluded(device);
            return this.InvokeOnUIThread(() =>
            {
                this.selectableDeviceViewModels.Add(
                    new SelectableVirtualDeviceViewModel(device, isFilteredByDefault));
            });
        }

        private System.Threading.Tasks.Task UpdateSelectableDevices()
        {
            return this.InvokeOnUIThread(() =>
            {
                while (this.selectableDeviceViewModels.Count > 1)
                {
                    this.selectableDeviceViewModels.RemoveAt(1);
                }

                foreach (var virtualDevice in this.GetAvailableDevices(this.ShowAllDevices))
                {
                    this.CreateAndAddSelectableDevice(virtualDevice);
                }
            });
        }

        private IVirtualDevice[] GetAvailableDevices(bool ignoreFilter)
        {
            // Flattens Devices across the gadgets, in VirtualGadgets order.
            var devices = this.virtualGadgetServices.VirtualGadgets.SelectMany(g => g.Devices);
            if (!ignoreFilter)
            {
                devices = devices.Where(this.ShouldDeviceBeIncluded);
            }
            return devices.ToArray();            
        }

        private bool ShouldDeviceBeIncluded(IVirtualDevice virtualDevice)
        {
            // The null "(None)" row always passes; with no filter set, every device passes too.
            if (virtualDevice == null)
            {
                return true;
            }

            bool? passesCheck = this.SelectableDeviceFilter?.Invoke(virtualDevice);
            return passesCheck == null || passesCheck.Value;
        }

        private void OnSelectedDeviceViewModelChangedChanged()
        {
            this.SelectedVirtualDevice = this.SelectedDeviceViewModel?.Model;
        }

        private void OnSelectedDeviceChanged()
        {
            this.UpdateSelectedDeviceViewModel();
        }

        private async void OnShowAllDevicesChanged()
        {
            this.applicationStoreServices.SetValue("showAllDevices", this.ShowAllDevices);
            // Captured before the rebuild and written back afterwards, so any change to
            // SelectedVirtualDevice while rows are replaced does not stick. The final call then
            // maps it to the new row.
            var device = this.SelectedVirtualDevice;
            await this.UpdateSelectableDevices();
            this.SelectedVirtualDevice = device;
            await this.UpdateSelectedDeviceViewModel();
        }

        private System.Threading.Tasks.Task UpdateSelectedDeviceViewModel()
        {
            return this.InvokeOnUIThread(() =>
            {
                var device = this.SelectedVirtualDevice;

                // A device hidden by the current filter, or no longer in any gadget, maps to
                // "(None)". For example, with ShowAllDevices off and the selected device rejected
                // by SelectableDeviceFilter, the null row is chosen.
                if (!this.GetAvailableDevices(this.ShowAllDevices).Contains(this.SelectedVirtualDevice))
                {
                    device = null;
                }

                // Matches against the rebuilt rows by reference; a null device matches the
                // "(None)" row.
                this.SelectedDeviceViewModel =
                    this.selectableDeviceViewModels.FirstOrDefault(vm => vm.Model == device);
            });
        }

        public class SelectableVirtualDeviceViewModel
            : ViewModelBase<IVirtualDevice>
        {
            public SelectableVirtualDeviceViewModel(IVirtualDevice device, bool isFilteredByDefault)
                : base(device)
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
