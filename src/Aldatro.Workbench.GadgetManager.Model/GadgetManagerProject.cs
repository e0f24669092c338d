/*
 * A MEF-exported project that acts as a virtual gadget provider for the imported gadget services.
 * Once ready, it registers itself with those services and re-raises their create-gadget-completed
 * notifications as its own event. On dispose it unregisters by Id and detaches that handler.
 * Gadget additions and creation requests are passed on to subscribers as events without further
 * handling. The gadget list is derived from the project's children.
 */
namespace Aldatro.Workbench.GadgetManager.Model
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel.Composition;
	using System.Linq;
	using Aldatro.Common;
	using Aldatro.Workbench.Framework.Model;
	using Aldatro.Workbench.Framework.Model.GadgetModel;
	using Aldatro.Workbench.Framework.Model.GadgetModel.Services;
	using Aldatro.Workbench.Framework.Model.Services;

	/// <summary>
	/// NonShared creation policy means each import or factory request composes a separate project
	/// instance.
	/// </summary>
	[Export]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	public class GadgetManagerProject : ProjectBase<GadgetManagerProject.ContractContent, GadgetManagerProject.UserStateContractContent>, IVirtualGadgetProvider
	{
		#region constants

		public const string CurrentVersion = "1.0";

		#endregion constants

		#region imports

		/// <summary>
		/// Filled by MEF composition; OnReady and DisposeManaged both dereference it, so they rely
		/// on composition having completed first.
		/// </summary>
		[Import]
		private IVirtualGadgetServices virtualGadgetServices = null;

		#endregion imports

		#region properties

		public IEnumerable<IVirtualGadget> VirtualGadgets
		{
			// Filters the children to those implementing IVirtualGadget and copies them into a new
			// array on every get, so callers hold a snapshot unaffected by later child changes.
			get { return Children.OfType<IVirtualGadget>().ToArray(); }
		}

		public bool AutoReassociateSimilarGadgets { get; set; } = true;

		#endregion properties

		#region events

		public event EventHandler<IVirtualGadget> GadgetAdded;
		public event EventHandler<string> CreateGadgetRequested;
		public event EventHandler<CreateGadgetRequestCompletedEventArgs> CreateGadgetRequestCompleted;

		#endregion events

		#region public methods

		public void VirtualGadgetAdded(IVirtualGadget gadget)
		{
			GadgetAdded.Raise(this, gadget);
		}

		public void RequestCreateGadget(string connectionDescriptor)
		{
			CreateGadgetRequested.Raise(this, connectionDescriptor);
		}

		#endregion public methods

		#region protected methods

		protected override void OnReady()
		{
			// The project is registered as a provider before it subscribes, and DisposeManaged
			// undoes both steps.
			virtualGadgetServices.RegisterVirtualGadgetProvider(this);
			virtualGadgetServices.CreateGadgetRequestCompleted += OnCreateGadgetRequestCompleted;
		}

		protected override void DisposeManaged()
		{
			// Unregistration goes by Id rather than by reference. Removing the handler afterwards
			// stops the services from keeping a delegate to this disposed project.
			virtualGadgetServices.UnregisterVirtualGadgetProvider(this.Id);
			virtualGadgetServices.CreateGadgetRequestCompleted -= OnCreateGadgetRequestCompleted;
			base.DisposeManaged();
		}

		#endregion protected methods

		#region private methods

		private void OnCreateGadgetRequestCompleted(object sender, CreateGadgetRequestCompletedEventArgs e)
		{
			// Re-raised with this project as sender, so subscribers see the project instead of the
			// services that completed the request.
			CreateGadgetRequestCompleted.Raise(this, e);
		}

		#endregion private methods

		#region nested types

		public class ContractContent
		{
		}

		public class UserStateContractContent
		{
		}

		[Export(typeof(IProjectFactory))]
		public class Factory : ProjectFactoryBase<GadgetManagerProject>
		{
			/// <summary>
			/// Registers the project type under the "gadget-manager" id with CurrentVersion.
			/// </summary>
			public Factory() : base("gadget-manager", GadgetManagerProject.CurrentVersion, true) { }
		}

		#endregion nested types
	}
}
