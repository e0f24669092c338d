/*
 * Drives the Gadget Manager project node: it watches the zForce manager for connected gadgets,
 * matches them against the project's virtual gadgets, and publishes notifications that can start
 * creation of a virtual gadget. Subscribing to the model attaches the connection and
 * creation-completed handlers and then processes the gadgets already listed once; unsubscribing
 * detaches both handlers. A connected gadget is first checked for an exact descriptor match, then
 * for a virtual gadget with the same device types in the same order, and only otherwise offered
 * for creation. Creation goes through the model's request, and its completion event builds the
 * virtual gadget item with its devices and recorder.
 */
using System;
using System.Linq;
using System.Timers;
using Aldatro.Common.Configuration;
using Aldatro.Common.Extensions;
using Aldatro.Common.Model;
using Aldatro.Common.ZForce.Communication;
using Aldatro.Workbench.Framework.Model;
using Aldatro.Workbench.Framework.Model.GadgetModel;
using Aldatro.Workbench.Framework.Model.GadgetModel.Services;
using Aldatro.Workbench.Framework.Model.Notifications;
using Aldatro.Workbench.Framework.PresentationModel;
using Aldatro.Workbench.Framework.PresentationModel.Attributes;
using Aldatro.Workbench.Framework.PresentationModel.ViewModels;
using Aldatro.Workbench.Framework.PresentationModel.ViewModels.ContextMenu;

using Aldatro.Workbench.GadgetManager.Model;
using Aldatro.Workbench.GadgetManager.Model.ProjectItems;

using System.ComponentModel.Composition;
using Aldatro.Common.PresentationModel;

namespace Aldatro.Workbench.GadgetManager.PresentationModel.ViewModels
{
    /// <summary>
    /// Exported as a non-shared MEF part, so each import receives its own instance; the nested
    /// factory exposes it under the same "gadget-manager" type id as the ProjectId attribute.
    /// </summary>
    [ProjectTitle("Gadget Manager")]
    [ProjectId("gadget-manager")]
    [Export]
    [PartMetadata("composition-group", "gadget-manager")]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class GadgetManagerProjectViewModel : ProjectViewModelBase<GadgetManagerProject>
    {
        #region Fields

        [Import]
        private IConfigurationServices configurationServices;

        [Import]
        private ZForceManager zForceManager;

        [Import]
        private INotificationServices notificationServices;
        /// <summary>
        /// Defaults to true until OnCompositionCompleted reads the configured value; when false, no
        /// activatable creation offer is published for unmatched gadgets.
        /// </summary>
        private bool createGadgetNotificationEnabled = true;
        #endregion

        #region Methods

        #region overrides

        [Export(typeof(IProjectViewModelFactory))]
        private class GadgetManagerProjectViewModelFactory : ProjectViewModelFactoryBase<GadgetManagerProjectViewModel>
        {
            public override string ProjectTypeId => "gadget-manager";
        }

        protected override bool Removable
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// After the base subscription, both handlers are attached, and then
        /// ShowNotificationForNewGadgets handles the gadgets the manager already lists at this
        /// point.
        /// </summary>
        protected override void OnSubscribeToModel()
        {
            base.OnSubscribeToModel();
            this.zForceManager.GadgetConnected += OnGadgetConnected;
            Model.CreateGadgetRequestCompleted += OnCreateGadgetRequestCompleted;

            this.ShowNotificationForNewGadgets();

        }
        /// <summary>
        /// Removes both handlers before the base unsubscription, the reverse of the order in
        /// OnSubscribeToModel.
        /// </summary>
        protected override void OnUnsubscribeFromModel()
        {
            this.zForceManager.GadgetConnected -= OnGadgetConnected;
            Model.CreateGadgetRequestCompleted -= OnCreateGadgetRequestCompleted;
            base.OnUnsubscribeFromModel();
        }

        protected override void OnPopulateContextMenu(IContextMenuBuilder contextMenu)
        {
            base.OnPopulateContextMenu(contextMenu);
            // "New Gadget" requests creation with no connection descriptor, so the completed
            // handler creates an item but selects no gadget for it.
            contextMenu.ForCategory("add", cat => cat.AddMenuItem("Add", subMenu => subMenu.AddMenuItem("New Gadget", () =>OnCreateGadget()).AddMenuItem("Existing Gadget", OnAddExistingGadget)).AddSeparator());
        }

        protected override void OnCompositionCompleted()
        {
            base.OnCompositionCompleted();
            this.createGadgetNotificationEnabled = this.configurationServices.GetModule<GadgetManagerConfiguration>().CreateGadgetNotificationEnabled;

        }

        #endregion
        #region Methods

        /// <summary>
        /// The item and view model are created for every completed request; a null
        /// ConnectionDescription stops there, leaving a virtual gadget with no selected gadget,
        /// devices or recorder. Otherwise the gadget is selected first, because
        /// CreateVirtualDevicesForAllZForceDevices reads the gadget back from the model, and the
        /// model is told about the new virtual gadget last.
        /// </summary>
        private void OnCreateGadgetRequestCompleted(object sender, CreateGadgetRequestCompletedEventArgs e)
        {
            VirtualZForceGadgetProjectItemViewModel virtualGadgetVm = (VirtualZForceGadgetProjectItemViewModel)CreateProjectItemAndViewModel("virtal-gadget-item", e.Name);

            if (e.ConnectionDescription == null)
            {
                return;
            }

            virtualGadgetVm.Model.SelectGadget(e.ConnectionDescription);
            virtualGadgetVm.CreateVirtualDevicesForAllZForceDevices();
            Model.VirtualGadgetAdded(virtualGadgetVm.Model);
        }

        private void ShowNotificationForNewGadgets()
        {
            // Keeps only gadgets whose descriptor matches no existing virtual gadget; these are
            // the candidates for reassociation or creation.
            var physicalGadgets = this.zForceManager.GetGadgets().Where(g => !this.HasVirtualGadgetForZForceGadget(g)).ToArray();

            // Every listed gadget, matched or not, gets a three-second connected notification.
            // Names are cut to 16 characters before "..." is added, so a 20-character name shows
            // its first 16, while a 5-character name shows whole, followed by "...".
            foreach (var gadget in this.zForceManager.GetGadgets())
            {
                var displayName = gadget.Name.Substring(0, Math.Min(16, gadget.Name.Length));
                var gadgetconnected = (BasicNotification)this.notificationServices.CreateNotification("basic-notification",
                    NotificationCategory.Normal, $@"Gadget Connected", $@"{displayName}... connected");
                gadgetconnected.Duration = TimeSpan.FromMilliseconds(3000);
                this.notificationServices.PublishNotification(gadgetconnected);
            }

            if (!physicalGadgets.Any())
            {
                return;
            }
            // Each unmatched gadget is tried for reassociation; one that is not reassociated gets
            // its own activatable notification when enabled. The title counts all unmatched
            // gadgets, so with three unmatched and none reassociated, three notifications each
            // read "3 New Gadget(s) Available", each starting creation for its own gadget's
            // descriptor.
            foreach (var gadget in physicalGadgets)
            {
                if (this.ReassociateSimilarGadgets(gadget))
                {
                    continue;
                }
  

                if (this.createGadgetNotificationEnabled)
                {

                    BasicNotification newGadgetNotification = this.notificationServices.CreateBasicNotification(
                        NotificationCategory.Normal,
                        $@"{physicalGadgets.Length} New Gadget(s) Available", @"Click here to create virtual zForce Gadget(s)");
                    newGadgetNotification.IsActivatable = true;
                    newGadgetNotification.Duration = TimeSpan.FromSeconds(10);
                    newGadgetNotification.Activated += (d, e) => this.OnCreateGadget(gadget.ConnectionDescriptor);

                    this.notificationServices.PublishNotification(newGadgetNotification);
                }
            }
        }
        
        private void OnCreateGadget(string gadgetConnectionDescription = null)
        {
            Model.RequestCreateGadget(gadgetConnectionDescription);
        }

        /// <summary>
        /// Handles a later connection in a fixed order. A gadget whose descriptor already belongs
        /// to a virtual gadget only gets the connected notification. Otherwise reassociation is
        /// tried, and it publishes its own notification when it succeeds. If it fails, the
        /// configuration flag picks between a plain connected notification and a ten-second
        /// activatable creation offer.
        /// </summary>
        private void OnGadgetConnected(object sender, ZForceGadgetConnectionEventArgs e)
        {
            if (this.HasVirtualGadgetForZForceGadget(e.Gadget))
            {
                var displayName = e.Gadget.Name.Substring(0, Math.Min(16, e.Gadget.Name.Length));
                var gadgetconnected = (BasicNotification)this.notificationServices.CreateNotification("basic-notification",
                    NotificationCategory.Normal, $@"Gadget Connected", $@"{displayName}... connected");
                gadgetconnected.Duration = TimeSpan.FromMilliseconds(3000);
                this.notificationServices.PublishNotification(gadgetconnected);
                return;
            }

            if (this.ReassociateSimilarGadgets(e.Gadget))
            {
                return;
            }

            if (!this.createGadgetNotificationEnabled)
            {
                var displayName = e.Gadget.Name.Substring(0, Math.Min(16, e.Gadget.Name.Length));
                var gadgetconnected = (BasicNotification)this.notificationServices.CreateNotification("basic-notification",
                    NotificationCategory.Normal, $@"Gadget Connected", $@"{displayName}... connected");
                gadgetconnected.Duration = TimeSpan.FromMilliseconds(3000);
                this.notificationServices.PublishNotification(gadgetconnected);
                return;
            }

            var newGadgetNotification = this.notificationServices.CreateBasicNotification(
                NotificationCategory.Normal,
                $@"New Gadget Available", "Click here to create a new virtual zForce Gadget");
            newGadgetNotification.Duration = TimeSpan.FromSeconds(10);
            newGadgetNotification.IsActivatable = true;
            // Activation runs OnCreateGadget through InvokeOnUIThread, using the descriptor
            // captured from the event arguments.
            newGadgetNotification.Activated += (d, g) =>
            {
                this.InvokeOnUIThread(() => this.OnCreateGadget(e.Gadget.ConnectionDescriptor));
             };

            this.notificationServices.PublishNotification(newGadgetNotification);
        }

        /// <summary>
        /// Looks for a virtual gadget whose device list matches the new gadget's, both in count and
        /// in device type at each position: virtual [T1, T2] matches physical [T1, T2] but not [T2,
        /// T1] or [T1]. A match is used only if the model allows auto-reassociation and the virtual
        /// gadget has no physical gadget; otherwise the search goes on. The first usable match
        /// takes the new gadget's descriptor, a five-second notification is published, and true is
        /// returned. False means nothing changed.
        /// </summary>
        private bool ReassociateSimilarGadgets(IZForceGadget newGadget)
        {
            foreach (var virtualGadgetModel in Model.VirtualGadgets.OfType<VirtualZForceGadgetProjectItem>())
            {
                var hasSimilarDevices = true;
                // Only VirtualZForceDeviceProjectItem entries count, so other item types in
                // Devices are left out of both the count and the type comparison.
                var virtualDevices = virtualGadgetModel.Devices.OfType<VirtualZForceDeviceProjectItem>().ToList();
                var physicalDevices = newGadget.Devices.ToList();

                if (virtualDevices.Count != physicalDevices.Count)
                {
                    continue;
                }

                for (int i = 0; i < virtualDevices.Count; i++)
                {
                    var virtualType = virtualDevices[i].ZForceDeviceType;
                    var physicalType = physicalDevices[i].DeviceType;
                    if (virtualType != physicalType)
                    {
                        hasSimilarDevices = false;
                        break;
                    }
                }

                if (!hasSimilarDevices)
                {
                    continue;
                }

                // When AutoReassociateSimilarGadgets is off, every candidate is skipped, so the
                // method returns false.
                if (!Model.AutoReassociateSimilarGadgets || virtualGadgetModel.HasPhysicalGadget)
                {
                    continue;
                }

                virtualGadgetModel.ZForceGadgetConnectionDescriptor = newGadget.ConnectionDescriptor;
                var connectedNotification = (BasicNotification)this.notificationServices.CreateNotification("basic-notification",
                    NotificationCategory.Normal, "Gadget Reassociated", $@"{virtualGadgetModel.Name} is now used for newly connected gadget {newGadget.Name}");
                connectedNotification.Duration = TimeSpan.FromMilliseconds(5000);
                this.notificationServices.PublishNotification(connectedNotification);

                return true;
            }

            return false;
        }

        /// <summary>
        /// True when any virtual gadget's stored descriptor equals the gadget's descriptor under
        /// ==. This is the exact match that is tested before the looser type-based reassociation.
        /// </summary>
        private bool HasVirtualGadgetForZForceGadget(IZForceGadget gadget)
        {
            foreach (var virtualGadgetModel in Model.VirtualGadgets.OfType<VirtualZForceGadgetProjectItem>())
            {
                if (virtualGadgetModel.ZForceGadgetConnectionDescriptor == gadget.ConnectionDescriptor)
                {
                    return true;
                }
            }

            return false;
        }


        private void OnAddExistingGadget()
        {

        }
        #endregion

        #endregion

    }
}
