/*
 * Shows the virtual zForce gadget project item's gadget in a Control Panel section as read-only
 * footer text, and lets the user pick a different gadget. A browse request opens a selection
 * dialog. On confirmation, the chosen gadget's connection descriptor, or null, goes to the model.
 * While subscribed, the model's connect, disconnect and change events re-announce that text so the
 * view reads it again.
 */
#region Using Directives

#endregion

using System;
using System.ComponentModel.Composition;

using Aldatro.Common.PresentationModel.ViewModels;
using Aldatro.Workbench.GadgetManager.Model.ProjectItems;

namespace Aldatro.Workbench.GadgetManager.PresentationModel.ViewModels
{
    /// <summary>
    /// NonShared makes MEF create a new instance for each import rather than reuse one.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class VirtualZForceGadgetControlPanelSectionViewModel : GadgetManagerSectionViewModelBase<VirtualZForceGadgetProjectItem>, IPresentableBrowseCallback
    {
        #region

        public VirtualZForceGadgetControlPanelSectionViewModel()
            : base(null, null, "Control Panel")
        {
        }

        #endregion

        [PresentableProperty(
            "zForce Gadget",
            0,
            "",
            Usage = PresentableUsage.ReadOnly | PresentableUsage.Footer)]
        public string ZForceGadgetDescriptor
        {
            get 
            {
                // A connected gadget's name comes first. A descriptor without a connected gadget
                // yields e.g. "Selected gadget not connected (X)". Otherwise the no-selection text
                // is returned.
                var zForceGadget = Model.GetZForceGadget();

                if (zForceGadget != null)
                {
                    return zForceGadget.Name;
                }
                
                if (Model.ZForceGadgetConnectionDescriptor != null)
                {
                    return string.Format("Selected gadget not connected ({0})", Model.ZForceGadgetConnectionDescriptor);
                }
                
                return "(No zForce gadget selected)";
            }
        }

        #region Overrides

        protected override void OnSubscribeToModel()
        {
            // The base subscribes first here and unsubscribes last below, so teardown mirrors
            // setup.
            base.OnSubscribeToModel();

            Model.ZForceGadgetConnected += OnZForceGadgetConnected;
            Model.ZForceGadgetDisconnected += OnZForceGadgetDisconnected;
            Model.ZForceGadgetChanged += OnZForceGadgetChanged;
        }

        protected override void OnUnsubscribeFromModel()
        {
            Model.ZForceGadgetConnected -= OnZForceGadgetConnected;
            Model.ZForceGadgetDisconnected -= OnZForceGadgetDisconnected;
            Model.ZForceGadgetChanged -= OnZForceGadgetChanged;

            base.OnUnsubscribeFromModel();
        }
        
        #endregion

        #region private methods

        private async void OnSelectZForceGadget()
        {
            // The using block disposes the dialog view model whether the user confirms or cancels.
            using (var dialogViewModel = ViewModelFactory.CreateViewModel<SelectZForceGadgetDialogViewModel>())
            { 
                // Preselects the current gadget, which is null when none is connected.
                dialogViewModel.SelectedGadget = Model.GetZForceGadget();
                // A cancelled dialog leaves the model's selection unchanged.
                if (!await DialogServices.ShowDialog(dialogViewModel))
                {
                    return;
                }

                // Confirming with no gadget selected passes null to the model.
                Model.SelectGadget(dialogViewModel.SelectedGadget != null ? dialogViewModel.SelectedGadget.ConnectionDescriptor : null);
            }
        }

        #endregion

        #region Model event handlers

        private void OnZForceGadgetConnected(object sender, EventArgs e)
        {
            NotifyPropertyChanged(() => ZForceGadgetDescriptor);
        }

        private void OnZForceGadgetDisconnected(object sender, EventArgs e)
        {
            NotifyPropertyChanged(() => ZForceGadgetDescriptor);
        }

        private void OnZForceGadgetChanged(object sender, EventArgs e)
        {
            NotifyPropertyChanged(() => ZForceGadgetDescriptor);
        }

        #endregion

        #region IPresentableBrowseCallback

        /// <summary>
        /// The browse parameter is ignored; every browse opens the same dialog.
        /// </summary>
        void IPresentableBrowseCallback.NotifyBrowse(object parameter)
        {
            OnSelectZForceGadget();
        }

        #endregion
    }
}
