/*
 * A dialog view model for creating a virtual zForce gadget. The user enters a name, picks a
 * physical zForce gadget through a browse action on the gadget property, and chooses whether a
 * virtual device is created for each physical device. The browse path runs NotifyBrowse, which
 * opens a selection dialog, stores the chosen gadget's connection descriptor in
 * ConnectionDescription and refreshes the gadget text. That text is recomputed from the injected
 * ZForceManager on every read, so the connect and disconnect handlers only need to raise a change
 * notification. The nested enabler keeps the virtual-devices option disabled until a descriptor is
 * stored.
 */
namespace Aldatro.Common.PresentationModel.ViewModels
{
    using System.ComponentModel.Composition;

    using Aldatro.Common.ZForce.Communication;

    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class CreateVirtualZForceGadgetDialogViewModel : DialogViewModelBase, IPresentableBrowseCallback
    {
        /// <summary>
        /// Set by composition. The gadget text getter, the browse handler and the event
        /// subscriptions all use it, so it must be present before any of them run.
        /// </summary>
        [Import]
        private ZForceManager zForceManager;

        private string name;

        /// <summary>
        /// Starts as true, so the option is on when the dialog opens.
        /// </summary>
        private bool shouldCreateVirtualDevices = true;

        public CreateVirtualZForceGadgetDialogViewModel()
            : base("Create Virtual zForce Gadget")
        {
        }

        [PresentableProperty("Name", 0, "", IsRequired = true)]
        public string Name
        {
            get
            {
                return this.name;
            }

            set
            {
                this.SetPropertyBackingField(ref this.name, value);
            }
        }

        [PresentableProperty(
            "zForce Gadget",
            1,
            "",
            Usage = PresentableUsage.Browsable,
            IsValidatable = false,
            Description = "Select the physical zForce device.")]
        public string ZForceGadgetDescriptor
        {
            get
            {
                // The gadget is looked up from the stored descriptor on every read instead of
                // being cached. A null result falls through to the two fallback texts.
                var selectedGadget = this.zForceManager.GetGadgetFromConnectionDescriptor(this.ConnectionDescription);
                if (selectedGadget != null)
                {
                    return selectedGadget.Name;
                }

                // The fallback text depends on whether a descriptor was stored at all. For
                // example, a stored descriptor whose gadget the manager does not return gives the
                // "Selected gadget not connected (…)" text that names the descriptor.
                return this.ConnectionDescription != null
                           ? "Selected gadget not connected (" + this.ConnectionDescription + ")"
                           : "(No zForce gadget selected)";
            }
        }

        [PresentableProperty(
            "Create Virtual Devices",
            2,
            "",
            IsRequired = true,
            IsValidatable = false,
            Enabler = typeof(AutoCreateVirtualDevicesPropertyEnabler),
            Description = "For each physical zForce device on the selected gadget a Virtual zForce Device will be created.")]
        public bool ShouldCreateVirtualDevices
        {
            get
            {
                return this.shouldCreateVirtualDevices;
            }

            set
            {
                this.SetPropertyBackingField(ref this.shouldCreateVirtualDevices, value);
            }
        }

        /// <summary>
        /// Within this class it is written only by the browse handler. Null means no gadget is
        /// chosen, which also disables ShouldCreateVirtualDevices through the enabler.
        /// </summary>
        public string ConnectionDescription { get; set; }

        protected override void OnCompositionCompleted()
        {
            // Imports are not yet set while the constructor runs, so the subscriptions are made
            // here, once composition has filled in zForceManager.
            this.zForceManager.GadgetConnected += this.OnGadgetConnected;
            this.zForceManager.GadgetDisconnected += this.OnGadgetDisconnected;

            base.OnCompositionCompleted();
        }

        protected override void DisposeManaged()
        {
            // Unsubscribing here removes the manager's references to this dialog when the dialog
            // is disposed.
            this.zForceManager.GadgetConnected -= this.OnGadgetConnected;
            this.zForceManager.GadgetDisconnected -= this.OnGadgetDisconnected;

            base.DisposeManaged();
        }

        /// <summary>
        /// The current gadget is preselected in the selection dialog. The stored descriptor is
        /// replaced only when the dialog is confirmed, and a confirmed dialog with no selection
        /// clears it to null. The selection dialog is disposed when the using block ends, after the
        /// await has finished.
        /// </summary>
        private async void OnSelectZForceGadget()
        {
            using (var dialogViewModel = this.ViewModelFactory.CreateViewModel<SelectZForceGadgetDialogViewModel>())
            {
                dialogViewModel.SelectedGadget = this.zForceManager.GetGadgetFromConnectionDescriptor(this.ConnectionDescription);
                var result = await this.DialogServices.ShowDialog(dialogViewModel);
                if (!result)
                {
                    return;
                }

                this.ConnectionDescription = dialogViewModel.SelectedGadget == null
                                                 ? null
                                                 : dialogViewModel.SelectedGadget.ConnectionDescriptor;
                // The gadget text is a computed property with no setter, so its change has to be
                // announced explicitly. This notification also makes the enabler re-check
                // ConnectionDescription.
                this.NotifyPropertyChanged("ZForceGadgetDescriptor");
            }
        }

        /// <summary>
        /// When a gadget connects or disconnects, the text can switch between the gadget name and
        /// the "not connected" text, so the view is told to re-read it.
        /// </summary>
        private void OnGadgetConnected(object sender, ZForceGadgetConnectionEventArgs e)
        {
            this.NotifyPropertyChanged("ZForceGadgetDescriptor");
        }

        private void OnGadgetDisconnected(object sender, ZForceGadgetConnectionEventArgs e)
        {
            this.NotifyPropertyChanged("ZForceGadgetDescriptor");
        }

        /// <summary>
        /// Browse commands of property rows reach the owning view model through this interface. The
        /// parameter is ignored because this dialog has only one browsable property.
        /// </summary>
        void IPresentableBrowseCallback.NotifyBrowse(object parameter)
        {
            this.OnSelectZForceGadget();
        }

        /// <summary>
        /// The enabler base raises its change event after every property change of the dialog.
        /// ConnectionDescription raises no notification of its own, so the re-check depends on the
        /// ZForceGadgetDescriptor notification sent after browsing.
        /// </summary>
        private class AutoCreateVirtualDevicesPropertyEnabler : PresentablePropertyEnabler<CreateVirtualZForceGadgetDialogViewModel>
        {
            public override bool IsEnabled
            {
                get
                {
                    return this.ViewModel.ConnectionDescription != null;
                }
            }
        }
    }
}
