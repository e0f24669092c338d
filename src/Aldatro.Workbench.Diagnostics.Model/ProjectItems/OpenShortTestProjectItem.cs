/*
 * Runs an open/short test on the zForce device behind a chosen virtual gadget.
 * SelectVirtualSourceGadget resolves the gadget id and moves the connect, disconnect and changed
 * handlers from the old source to the new one. It caches the device in zForceGadget, and each
 * handler re-resolves that cache and raises DeviceChanged. PerformOpenShortTest stores the
 * device's answer in OpenShortTestResult and then raises OpenShortTestFinished. The gadget id is
 * saved in the metadata contract and selected again on load.
 */
using System;
using System.Threading.Tasks;

using System.ComponentModel.Composition;
using Aldatro.Common.ZForce.Communication;
using Aldatro.Workbench.Framework.Model;
using Aldatro.Workbench.Framework.Model.GadgetModel;
using Aldatro.Workbench.Framework.Model.GadgetModel.Services;

namespace Aldatro.Workbench.Diagnostics.Model.ProjectItems
{
	[Export]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	public class OpenShortTestProjectItem : DiagnosticsProjectItemBase<
		IProjectItem,
		OpenShortTestProjectItem.MetadataContractContent,
		OpenShortTestProjectItem.UserStateContractContent>
	{
		public const string CurrentVersion = "1.0";
		public const string ProjectItemTypeId = "dg-openshorttest-item";

		[Import]
		private IVirtualGadgetServices virtualGadgetServices;

		/// <summary>
		/// Null when no source is selected, the source is not a zForce gadget or it has no device.
		/// HasValidGadget and PerformOpenShortTest both depend on it.
		/// </summary>
		private ZForceGadget zForceGadget;

		public event EventHandler DeviceChanged;
		public event EventHandler GadgetConnected;
		public event EventHandler GadgetChanged;
		public event EventHandler OpenShortTestFinished;

		public Aldatro.DeviceInterface.Message.OpenShortInformationData OpenShortTestResult { get; private set; }

		public override void SelectVirtualSourceGadget(string gadgetId)
		{
			if (VirtualGadgetId == gadgetId)
			{
				// An unchanged id means the handlers are already attached; returning also keeps
				// them from being attached twice.
				return;	// already registered, nothing to do
			}

			// unregister from old Gadget
			if (Gadget is IVirtualZForceGadget)
			{
				((IVirtualZForceGadget)Gadget).ZForceGadgetConnected -= OnZForceGadgetConnected;
				((IVirtualZForceGadget)Gadget).ZForceGadgetDisconnected -= OnZForceGadgetDisconnected;
				((IVirtualZForceGadget)Gadget).ZForceGadgetChanged -= OnZForceGadgetChanged;
			}

			// register to new Gadget
			VirtualGadgetId = gadgetId;
			Gadget = virtualGadgetServices.FindVirtualGadgetById(gadgetId);
			
			// The "none" source clears the device and still raises DeviceChanged, so listeners see
			// that no device is left.
			if (Gadget == null)
			{
				zForceGadget = null;
				DeviceChanged.Raise(this);
				return;
			}

			if (Gadget is IVirtualZForceGadget)
			{
				((IVirtualZForceGadget)Gadget).ZForceGadgetConnected += OnZForceGadgetConnected;
				((IVirtualZForceGadget)Gadget).ZForceGadgetDisconnected += OnZForceGadgetDisconnected;
				((IVirtualZForceGadget)Gadget).ZForceGadgetChanged += OnZForceGadgetChanged;
			}

			// The as-casts yield null for a non-zForce source, which leaves HasValidGadget false.
			zForceGadget = (Gadget as IVirtualZForceGadget)?.GetZForceGadget() as ZForceGadget;

			DeviceChanged.Raise(this);
		}

		public bool HasValidGadget()
		{
			return zForceGadget != null;
		}

		public async Task PerformOpenShortTest()
		{
			// With no device, the method returns without raising OpenShortTestFinished, and
			// OpenShortTestResult keeps its previous value.
			if (zForceGadget == null)
				return;
			
			// The result is stored before the event is raised, so OpenShortTestFinished handlers
			// can read it.
			OpenShortTestResult = await zForceGadget.GetOpenShortInformationAsync();

			OpenShortTestFinished.Raise(this);
		}

		private void OnZForceGadgetConnected(object sender, EventArgs args)
		{
			// DeviceChanged is raised before GadgetConnected, so device-dependent listeners update
			// before connect-specific ones.
			zForceGadget = (Gadget as IVirtualZForceGadget)?.GetZForceGadget() as ZForceGadget;

			DeviceChanged.Raise(this);
			GadgetConnected.Raise(this);
		}

		private void OnZForceGadgetDisconnected(object sender, EventArgs args)
		{
			// Re-reads the device instead of clearing it, then raises DeviceChanged so listeners
			// can check HasValidGadget again.
			zForceGadget = (Gadget as IVirtualZForceGadget)?.GetZForceGadget() as ZForceGadget;
			
			DeviceChanged.Raise(this);
		}

		private void OnZForceGadgetChanged(object sender, EventArgs e)
		{
			// Re-resolves the device after a swap, then raises the general DeviceChanged before
			// the specific GadgetChanged.
			zForceGadget = (Gadget as IVirtualZForceGadget)?.GetZForceGadget() as ZForceGadget;
			
			DeviceChanged.Raise(this);
			GadgetChanged.Raise(this);
		}

		protected override MetadataContractContent GetTypedMetadataContractContent()
		{
			return new MetadataContractContent
				{
					VirtualGadgetId = VirtualGadgetId
				};
		}

		protected override void InitializeFromTypedContractContent(MetadataContractContent content)
		{
			base.InitializeFromTypedContractContent(content);
			// Restoring selects the saved gadget again, which attaches the handlers and raises
			// DeviceChanged.
			SelectVirtualSourceGadget(content.VirtualGadgetId);
		}

		#region Nested class

		#region MetadataContractContent
		public class MetadataContractContent
		{
			public string VirtualGadgetId { get; set; }
		}
		#endregion

		#region UserStateContractContent
		public class UserStateContractContent
		{
		}
		#endregion

		#region Factory
		[Export(typeof(IProjectItemFactory))]
		public class Factory : ProjectItemFactoryBase<OpenShortTestProjectItem>
		{
			/// <summary>
			/// Registers this item type under "dg-openshorttest-item" with version "1.0".
			/// </summary>
			public Factory() : base(OpenShortTestProjectItem.ProjectItemTypeId, OpenShortTestProjectItem.CurrentVersion) { }
		}
		#endregion

		#endregion
	}
}
