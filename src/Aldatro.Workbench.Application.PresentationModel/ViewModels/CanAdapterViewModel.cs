/*
 * Holds one CAN adapter and the gadgets registered on it, and keeps the explorer's saved gadget
 * list in step. Setup must run before AddGadget, RemoveGadget or the add command, since all of
 * them use the adapter and explorer it stores. AddGadget registers with the adapter and then adds
 * a row on the UI thread, but leaves the saved list alone. The add command and RemoveGadget also
 * edit the explorer's CanAdaptersGadgets entry under the lowercased adapter Id and call
 * SaveContract.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using System.Windows.Input;
using Aldatro.Common;
using Aldatro.Common.PresentationModel.ViewModels;
using Aldatro.DeviceInterface.Api.Gadget;
using Aldatro.DeviceInterface.Api.Gadget.Can;

namespace Aldatro.Workbench.Application.PresentationModel.ViewModels
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class CanAdapterViewModel 
        : ComposableViewModelBase<object>
    {
        private CanAdapter canAdapter;
        private readonly ObservableCollection<CanGadgetViewModel> gadgetViewModels = new ObservableCollection<CanGadgetViewModel>();
        ZForceExplorerViewModel zForceExplorer;

        /// <summary>
        /// No model is passed to the base. The add command is bound here, so it exists before
        /// Setup, but it only works after Setup.
        /// </summary>
        public CanAdapterViewModel()
            : base(null)
        {
            AddGadgetCommand = DelegateCommand.Create(OnAddGadget);
        }

        public string Id { get; private set; }

        public ICommand AddGadgetCommand { get; private set; }
        
        public IEnumerable<CanGadgetViewModel> GadgetViewModels => gadgetViewModels;

        public void Setup(ZForceExplorerViewModel zForceExplorer, CanAdapter canAdapter)
        {
            this.zForceExplorer = zForceExplorer;
            this.canAdapter = canAdapter;
            this.Id = this.canAdapter.Id;
        }

        /// <summary>
        /// The gadget is registered on the adapter before its row is created, so the row holds the
        /// descriptor it needs for deregistering. With name "Door", rxId 10 and txId 20, the
        /// description reads "Door (Rx: 10, Tx: 20)". The explorer calls this when it replays saved
        /// gadgets, which is why the saved list is not touched here.
        /// </summary>
        public async Task AddGadget(string name, int txId, int rxId)
        {
            GadgetDescriptor gadgetDescriptor = canAdapter.RegisterGadget(name, txId, rxId);

            await InvokeOnUIThread(() =>
            {
                gadgetViewModels.Add(new CanGadgetViewModel(name, $"{name} (Rx: {rxId}, Tx: {txId})", this, gadgetDescriptor));
            });
        }

        public async Task RemoveGadget(CanGadgetViewModel canGadgetViewModel)
        {
            await InvokeOnUIThread(() =>
            {
                gadgetViewModels.Remove(canGadgetViewModel);
                canAdapter.DeregisterGadget(canGadgetViewModel.GadgetDescriptor);

                // Saved entries are matched by gadget name. The key is lowercased to match how
                // OnAddGadget and the explorer write keys.
                zForceExplorer.CanAdaptersGadgets.Adapters[canAdapter.Id.ToLower()].Remove(c => c.Name.Equals(canGadgetViewModel.Name), true);
                zForceExplorer.SaveContract();
            });
        }

        /// <summary>
        /// This is async void because it serves as the command handler.
        /// </summary>
        private async void OnAddGadget()
        {
            var dialogViewModel = ViewModelFactory.CreateViewModel<AddCanGadgetDialogViewModel>();

            // If the dialog is cancelled, the method returns before anything is registered or
            // saved.
            if (!await DialogServices.ShowDialog(dialogViewModel, "Add CAN Gadget", true, false, "OK"))
                return;

            await AddGadget(dialogViewModel.Name, dialogViewModel.TxId, dialogViewModel.RxId);

            // AddGadget does not record the gadget, so it is added to the saved list here. This
            // lets the gadget be restored the next time the explorer rebuilds adapters.
            zForceExplorer.CanAdaptersGadgets.Adapters[canAdapter.Id.ToLower()].Add(new ZForceExplorerViewModel.CanGadgetContract
            {
                Name = dialogViewModel.Name,
                RxId = dialogViewModel.RxId,
                TxId = dialogViewModel.TxId
            });

            zForceExplorer.SaveContract();

            dialogViewModel.Dispose();
        }
        
    }
}
