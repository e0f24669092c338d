/*
 * Lists connected zForce gadgets and CAN adapters. When composition completes, it subscribes to
 * the manager's events, registers itself as the error notifier, loads the saved CAN gadget list
 * and starts a background refresh of gadgets. A connect or disconnect fetches the gadget list on a
 * background task and then rebuilds the rows on the UI thread. A change in adapters rebuilds every
 * adapter view model and replays its saved gadgets. CanAdapterViewModel edits CanAdaptersGadgets
 * directly and calls SaveContract, using lowercased adapter Ids as keys.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Aldatro.Common.Model;
using Aldatro.Common.PresentationModel.Assets;
using Aldatro.Common.PresentationModel.ViewModels;
using Aldatro.Common;
using Aldatro.Common.Storage;
using Aldatro.Common.ZForce.Communication;
using Aldatro.DeviceInterface.Api.Gadget.Can;
using Aldatro.Workbench.Framework.Model.Notifications;
using Aldatro.Workbench.Framework.PresentationModel.ViewModels;

namespace Aldatro.Workbench.Application.PresentationModel.ViewModels
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ZForceExplorerViewModel
        : UtilityViewModelBase, IDeviceCommErrorNotifier
    {
        public const string ZFForceExplorerUtilityId = "zforce-explorer";
        private readonly ObservableCollection<ZForceGadgetViewModel> gadgetViewModels = new ObservableCollection<ZForceGadgetViewModel>();
        private readonly ObservableCollection<CanAdapterViewModel> canAdapterViewModels = new ObservableCollection<CanAdapterViewModel>();
        public ICommand BeginRenameCommand { get; private set; }

        [Import]
        private ZForceManager zForceManager;

        [Import]
        private INotificationServices notificationServices;

        [Import]
        IApplicationStoreServices applicationStoreServices;

        #region IUtilityViewModel properties
        public override string UtilityId => ZFForceExplorerUtilityId;

        public override string Caption => "zForce Explorer";

        public override Uri SmallIconUri => null;

        #endregion

        public IEnumerable<ZForceGadgetViewModel> GadgetViewModels => gadgetViewModels;
        public IEnumerable<CanAdapterViewModel> CanAdapterViewModels => canAdapterViewModels;

        /// <summary>
        /// This is shared with every CanAdapterViewModel. It is set by LoadContract and written
        /// back by SaveContract.
        /// </summary>
        public CanAdaptersGadgetsContract CanAdaptersGadgets { get; private set; }

        #region IZForceManager properties

        [PresentableProperty("Is Scanning Enabled", 0, "", IsValidatable = false)]
        public bool IsScanningEnabled
        {
            get { return zForceManager.IsScanningEnabled; }
            set { zForceManager.IsScanningEnabled = value; }
        }

        #endregion

        private ZForceGadgetViewModel selectedGadgetViewModel;

        public ZForceGadgetViewModel SelectedGadgetViewModel
        {
            get { return selectedGadgetViewModel; }
            set
            {
                SetPropertyBackingField(ref selectedGadgetViewModel, value);
            }
        }

        /// <summary>
        /// Shows an error notification for 5000 ms.
        /// </summary>
        public void ReportDeviceCommunicationError()
        {
            var notification = (BasicNotification)notificationServices.CreateNotification("basic-notification", NotificationCategory.Error,
                "Communication problem", $"Failed to communicate with gadget");
            notification.Duration = TimeSpan.FromMilliseconds(5000);
            notificationServices.PublishNotification(notification);
        }

        /// <summary>
        /// The whole contract is written under the same key that LoadContract reads.
        /// </summary>
        public void SaveContract()
        {
            applicationStoreServices.SetValue<CanAdaptersGadgetsContract>("can-gadgets", CanAdaptersGadgets);
        }

        protected override void OnCompositionCompleted()
        {
            base.OnCompositionCompleted();

            zForceManager.GadgetConnected += OnGadgetConnected;
            zForceManager.GadgetDisconnected += OnGadgetDisconnected;
            zForceManager.CanAdaptersChanged += OnCanAdaptersChanged;
            zForceManager.SetErrorNotifier(this);


            LoadContract();
            Task.Factory.StartNew(UpdateGadgetViewModels);
        }

        private void LoadContract()
        {
            // When nothing is stored, an empty dictionary is created, so later ContainsKey and key
            // writes have an object to work on.
            if (!applicationStoreServices.TryGetValue<CanAdaptersGadgetsContract>(out var contract,"can-gadgets"))
            {
                CanAdaptersGadgets = new CanAdaptersGadgetsContract { Adapters = new Dictionary<string, List<CanGadgetContract>>() };
                return;
            }

            CanAdaptersGadgets = contract;
        }

        private void OnCanAdaptersChanged(object sender, EventArgs eventArgs)
        {
            // The adapter list is cleared and rebuilt from scratch on every change.
            InvokeOnUIThread(async () =>
            {
                canAdapterViewModels.Clear();
                if (!zForceManager.CanAdapters.Any())
                    return;

                foreach (CanAdapter canAdapter in zForceManager.CanAdapters)
                {
                    var canAdapterViewModel = ViewModelFactory.CreateViewModel<CanAdapterViewModel>(vm => vm.Setup(this, canAdapter));
                    canAdapterViewModels.Add(canAdapterViewModel);
                    if (CanAdaptersGadgets.Adapters.ContainsKey(canAdapter.Id.ToLower()))
                    {
                        foreach (CanGadgetContract gadget in CanAdaptersGadgets.Adapters[canAdapter.Id.ToLower()])
                        {
                            // AddGadget is used rather than the add command, so replaying a saved
                            // gadget registers it without appending a duplicate saved entry.
                            await canAdapterViewModel.AddGadget(gadget.Name, gadget.TxId, gadget.RxId);
                        }
                    }
                    else
                    {
                        // An adapter with no saved gadgets gets an empty list. This lets
                        // CanAdapterViewModel index its key when adding or removing.
                        CanAdaptersGadgets.Adapters[canAdapter.Id.ToLower()] = new List<CanGadgetContract>();
                    }
                }
            });

        }

        private void UpdateGadgetViewModels()
        {
            // The gadgets are fetched off the UI thread and copied to an array before moving to
            // the UI thread.
            var gadgets = zForceManager.GetGadgets(exposeOnlyLowLevelEnabled: true).ToArray();

            InvokeOnUIThread(() =>
            {
                // Clearing replaces every row, so the selection is captured by its model and
                // restored by reference. If that gadget is gone, the selection becomes null. If
                // nothing was selected, the selection is left untouched.
                var selectedGadget = SelectedGadgetViewModel?.Model;

                gadgetViewModels.Clear();
                
                foreach (var gadget in gadgets)
                {
                    var gadgetViewModel = new ZForceGadgetViewModel(gadget);
                    gadgetViewModels.Add(gadgetViewModel);
                }

                if (selectedGadget != null)
                {
                    SelectedGadgetViewModel = gadgetViewModels.FirstOrDefault(vm => ReferenceEquals(vm.Model, selectedGadget));
                }
               
            });
        }

        protected override void DisposeManaged()
        {
            // These detach the handlers attached in OnCompositionCompleted.
            zForceManager.GadgetConnected -= OnGadgetConnected;
            zForceManager.GadgetDisconnected -= OnGadgetDisconnected;
            zForceManager.CanAdaptersChanged -= OnCanAdaptersChanged;

            base.DisposeManaged();
        }

        private void OnGadgetConnected(object sender, ZForceGadgetConnectionEventArgs e)
        {
            Task.Factory.StartNew(UpdateGadgetViewModels);
        }

        private void OnGadgetDisconnected(object sender, ZForceGadgetConnectionEventArgs e)
        {
            Task.Factory.StartNew(UpdateGadgetViewModels);

            // The name is cut to at most 16 characters. A 20-character name keeps its first 16,
            // while "Alpha" stays "Alpha", giving "Alpha... disconnected".
            var publicName = e.Gadget.Name.Substring(0, Math.Min(16, e.Gadget.Name.Length));

            var notification = (BasicNotification)notificationServices.CreateNotification("basic-notification", NotificationCategory.Info,
                "Gadget Disconnected", publicName+"... disconnected");
            notification.Duration = TimeSpan.FromMilliseconds(3000);
            notificationServices.PublishNotification(notification);
        }

        /// <summary>
        /// This is the stored shape: each lowercased adapter Id maps to its list of gadgets.
        /// </summary>
        public class CanAdaptersGadgetsContract
        {
            public Dictionary<string,List<CanGadgetContract>> Adapters { get; set; }
        }

        public class CanGadgetContract
        {
            public string Name { get; set; }
            public int RxId { get; set; }
            public int TxId { get; set; }
        }
    }

}
