using System.ComponentModel.Composition;
using Aldatro.Workbench.Framework.Model;
using Aldatro.Workbench.Framework.Model.Components;
using Aldatro.Workbench.Framework.Model.GadgetModel;
using Aldatro.Workbench.Framework.Model.GadgetModel.Services;

namespace Aldatro.Workbench.Diagnostics.Model.ProjectItems
{
	/// <summary>
	/// A generic base class for project items, defining basic behavior so that it can be used
	/// throughout the WorkBench.
	/// </summary>
	/// <typeparam name="TParent">The type of the parent item.</typeparam>
	/// <typeparam name="TMetadataContractContent">The type representing the project item contract content.</typeparam>
	/// <typeparam name="TUserStateContractContent">The type representing the user state contract content.</typeparam>
	public abstract class DiagnosticsProjectItemBase<TParent, TMetadataContractContent, TUserStateContractContent>
		: ProjectItemBase<TParent, TMetadataContractContent, TUserStateContractContent>, IDiagnosticsProjectItem
		where TMetadataContractContent : class
		where TUserStateContractContent : class
		where TParent: class, IProjectItem
	{
		/// <summary>
		/// Filled by MEF after construction, so VirtualChannelComponent returns null until the item
		/// has been composed. Subclasses set Gadget and VirtualGadgetId in
		/// SelectVirtualSourceGadget.
		/// </summary>
		[Import]
		private VirtualChannelComponent virtualChannelComponent;

		/// <summary>
		/// The component that provides commnuication with the Gadget.
		/// </summary>
		public VirtualChannelComponent VirtualChannelComponent { get { return virtualChannelComponent; } }

		/// <summary>
		/// A reference to the Gadget represented by the content of this item.
		/// </summary>
		public IVirtualGadget Gadget { get; set; }

		/// <summary>
		/// The id of the Virtual Gadget that is the current source in this item.
		/// </summary>
		public string VirtualGadgetId { get; set; }

		/// <summary>
		/// Each sub class must override this method to handle virtual source gadget selection.
		/// </summary>
		/// <param name="gadgetId"></param>
		public abstract void SelectVirtualSourceGadget(string gadgetId);
	}
}
