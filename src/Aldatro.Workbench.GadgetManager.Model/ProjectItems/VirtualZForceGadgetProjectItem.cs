/*
 * Represents a virtual gadget that binds to a physical gadget through a connection descriptor
 * string, resolved by the imported ZForceManager. Setting the descriptor raises
 * ZForceGadgetChanging, stores the value, recomputes IsConnected from whether the manager resolves
 * it, and then raises ZForceGadgetChanged. Connect and disconnect events from the manager are
 * filtered to this descriptor and forwarded as ZForceGadgetConnected and ZForceGadgetDisconnected.
 * Child device items listen to these events and reach hardware through GetZForceGadget. The
 * descriptor is the only persisted state, kept in the user-state contract; the metadata contract
 * is empty.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Aldatro.Common;
using Aldatro.Common.Model;
using Aldatro.Common.Model.Enums;
using Aldatro.Common.ZForce.Communication;
using Aldatro.Workbench.Framework.Model;
using Aldatro.Workbench.Framework.Model.GadgetModel;

namespace Aldatro.Workbench.GadgetManager.Model.ProjectItems
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class VirtualZForceGadgetProjectItem : ProjectItemBase<IProjectItem, VirtualZForceGadgetProjectItem.MetadataContractContent, VirtualZForceGadgetProjectItem.UserStateContractContent>, IVirtualZForceGadget
    {
        #region Constants

        public const string CurrentVersion = "1.0";
        public const string ProjectItemTypeId = "virtal-gadget-item";

        #endregion Constants

        #region Types

        public class MetadataContractContent
        {
        }

        public class UserStateContractContent
        {
            public string ConnectionDescriptor { get; set; }
        }

        #region Factories

        [Export(typeof(IProjectItemFactory))]
        public class Factory : ProjectItemFactoryBase<VirtualZForceGadgetProjectItem>
        {
            #region Construction

            public Factory()
                : base(VirtualZForceGadgetProjectItem.ProjectItemTypeId, VirtualZForceGadgetProjectItem.CurrentVersion)
            {

            }

            #endregion Construction
        }

        #endregion Factories

        #endregion Types

        #region Members

        /// <summary>
        /// Supplied by composition; GetZForceGadget, OnReady and DisposeManaged all dereference it.
        /// </summary>
        [Import]
        private ZForceManager zForceManager;

        #endregion Members

        #region Events

        public event EventHandler ZForceGadgetConnected;
        public event EventHandler ZForceGadgetDisconnected;
        public event EventHandler ZForceGadgetChanged;
        public event EventHandler ZForceGadgetChanging;

        #endregion Events

        #region Properties

        /// <summary>
        /// An equal value, including null to null, returns early and raises no events. Otherwise,
        /// Changing is raised while the old descriptor is still readable, and Changed is raised
        /// after IsConnected reflects the new one.
        /// </summary>
        public string ZForceGadgetConnectionDescriptor
        {
            get{return zForceGadgetConnectionDescriptor;}
            set
            {
                if (string.Equals(zForceGadgetConnectionDescriptor, value))
                {
                    return;
                }

                RaiseZForceGadgetChanging();
                zForceGadgetConnectionDescriptor = value;
                IsConnected = HasPhysicalGadget;
                RaiseZForceGadgetChanged();
            }
        }

        private string zForceGadgetConnectionDescriptor;

        /// <summary>
        /// Updated when the descriptor changes and when the manager reports a connect or disconnect
        /// for the matching descriptor.
        /// </summary>
        public bool IsConnected
        {
            get{return isConnected;}
            set{SetPropertyBackingField(ref isConnected, value);}
        }

        private bool isConnected;

        /// <summary>
        /// Asks the manager on every read; nothing is cached.
        /// </summary>
        public bool HasPhysicalGadget
        {
            get { return GetZForceGadget() != null; }
        }

        /// <summary>
        /// Returns an array snapshot of the child devices.
        /// </summary>
        public IEnumerable<IVirtualDevice> Devices
        {
            get{return Children.OfType<IVirtualDevice>().ToArray();}
        }

    	#endregion Properties

        #region Methods

        public void SetName(string name)
        {
            Name = name;
        }
        
        /// <summary>
        /// A null descriptor returns null without consulting the manager.
        /// </summary>
        public IZForceGadget GetZForceGadget()
        {
            if(ZForceGadgetConnectionDescriptor == null)
            {
                return null;
            }

            return zForceManager.GetGadgetFromConnectionDescriptor(ZForceGadgetConnectionDescriptor);
        }

        public void SelectGadget(string connectionDescriptor)
        {
            ZForceGadgetConnectionDescriptor = connectionDescriptor;
        }

        /// <summary>
        /// Subscriptions added here are removed in DisposeManaged. Both handlers compare
        /// descriptors, so events for other gadgets are ignored.
        /// </summary>
        protected override void OnReady()
        {
			base.OnReady();

            zForceManager.GadgetConnected += OnGadgetConnected;
            zForceManager.GadgetDisconnected += OnGadgetDisconnected;
        }

        protected override void DisposeManaged()
        {
            zForceManager.GadgetConnected -= OnGadgetConnected;
            zForceManager.GadgetDisconnected -= OnGadgetDisconnected;

            base.DisposeManaged();
        }

        #endregion Methods

        #region ProjectItem Methods

        /// <summary>
        /// Compares with string.Equals, which is ordinal, so descriptors that differ only in case
        /// do not match.
        /// </summary>
        private void OnGadgetConnected(object sender, ZForceGadgetConnectionEventArgs e)
        {
            if(!string.Equals(ZForceGadgetConnectionDescriptor, e.Gadget.ConnectionDescriptor))
            {
                return;
            }

            IsConnected = true;
            RaiseZForceGadgetConnected();
        }

        /// <summary>
        /// A stored null descriptor leaves the current one. A non-null descriptor goes through the
        /// property setter, so Changing and Changed fire and IsConnected is recomputed.
        /// </summary>
        protected override void InitializeFromTypedUserStateContractContent(UserStateContractContent contract)
        {
            if (contract.ConnectionDescriptor != null)
            {
                ZForceGadgetConnectionDescriptor = contract.ConnectionDescriptor;
            }
        }

        /// <summary>
        /// Returns null rather than an empty contract when no gadget is selected.
        /// </summary>
        protected override VirtualZForceGadgetProjectItem.UserStateContractContent GetTypedUserStateContractContent()
        {
            if (ZForceGadgetConnectionDescriptor == null)
            {
                return null;
            }

            return new UserStateContractContent() {ConnectionDescriptor = ZForceGadgetConnectionDescriptor};
        }

        private void OnGadgetDisconnected(object sender, ZForceGadgetConnectionEventArgs e)
        {
            if (!string.Equals(ZForceGadgetConnectionDescriptor, e.Gadget.ConnectionDescriptor))
            {
                return;
            }

            IsConnected = false;
            RaiseZForceGadgetDisconnected();
        }

        private void RaiseZForceGadgetConnected()
        {
            ZForceGadgetConnected.Raise(this);
        }

        private void RaiseZForceGadgetDisconnected()
        {
            ZForceGadgetDisconnected.Raise(this);
        }

        private void RaiseZForceGadgetChanging()
        {
            ZForceGadgetChanging.Raise(this);
        }

        private void RaiseZForceGadgetChanged()
        {
            ZForceGadgetChanged.Raise(this);
        }

		#endregion ProjectItem Methods
	}
}
