/*
 * Dialog view model for picking a zForce gadget from ZForceManager, plus a leading "(None)" row.
 * It keeps the list current while the dialog is open. After view services arrive it fills the
 * list, subscribes to connect and disconnect events, and matches the selection. Each event adds or
 * removes a row and then matches the selected gadget against the rows again. SelectedGadget and
 * SelectedGadgetViewModel update each other, and every change to the list or to the row selection
 * goes through InvokeOnUIThread. DisposeManaged removes the event handlers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;

using Aldatro.Common.PresentationModel.Validation;
using Aldatro.Common.ZForce.Communication;

namespace Aldatro.Common.PresentationModel.ViewModels
{
	[Export]
	[PartCreationPolicy (CreationPolicy.NonShared)]
	public class SelectZForceGadgetDialogViewModel : DialogViewModelBase
	{
		#region Imports

		[Import]
		private ZForceManager zForceManager;

		#endregion

		private IZForceGadget selectedGadget;

		private SelectableZForceGadgetViewModel selectedGadgetViewModel;
		private readonly ObservableCollection <SelectableZForceGadgetViewModel> selectableGadgetViewModels = new ObservableCollection <SelectableZForceGadgetViewModel> ();

		public SelectZForceGadgetDialogViewModel () : base ("Select zForce Gadget")
		{
		}

		public IZForceGadget SelectedGadget {
			get { return selectedGadget; }
			set { SetPropertyBackingField (ref selectedGadget, value, OnSelectedGadgetChanged); }
		}

		public SelectableZForceGadgetViewModel SelectedGadgetViewModel {
			get { return selectedGadgetViewModel; }
			set { SetPropertyBackingField (ref selectedGadgetViewModel, value, OnSelectedGadgetViewModelChangedChanged); }
		}

		public IEnumerable <SelectableZForceGadgetViewModel> SelectableGadgetViewModels => selectableGadgetViewModels;

		protected override void DisposeManaged ()
		{
			base.DisposeManaged ();
			// Unsubscribing releases the manager's references to this dialog once it is disposed.
			zForceManager.GadgetConnected -= OnGadgetConnected;
			zForceManager.GadgetDisconnected -= OnGadgetDisconnected;
		}

		protected override void OnViewServicesAvailable ()
		{
			base.OnViewServicesAvailable ();

			// The "(None)" row is queued first, so it heads the list, and a null SelectedGadget
			// matches it.
			CreateAndAddSelectableGadget (null);
			foreach (var gadget in zForceManager.GetGadgets (false)) {
				CreateAndAddSelectableGadget (gadget);
			}

			// The handlers are attached after the initial fill. A gadget that connects between
			// GetGadgets and this point raises no event here.
			zForceManager.GadgetConnected += OnGadgetConnected;
			zForceManager.GadgetDisconnected += OnGadgetDisconnected;

			UpdateSelectedGadgetViewModel ();
		}

		protected override void ValidateLocal (IList <ValidationItem> items)
		{
			if (SelectedGadgetViewModel == null) {
				// The "(None)" row counts as a selection. The error appears only when no row at
				// all is selected.
				items.Add (ValidationItem.Create (this, ValidationStatus.Error));
			}
			base.ValidateLocal (items);
		}

		private void CreateAndAddSelectableGadget (IZForceGadget gadget)
		{
			InvokeOnUIThread (() => selectableGadgetViewModels.Add (new SelectableZForceGadgetViewModel (gadget)));
		}

		private void RemoveSelectableGadget (IZForceGadget gadget)
		{
			InvokeOnUIThread (
				() => {
					// A gadget with no row is ignored, so a repeated disconnect event changes
					// nothing.
					var index = selectableGadgetViewModels.IndexOf (vm => vm.Model == gadget);
					if (index < 0) {
						return;
					}
					selectableGadgetViewModels.RemoveAt (index);
				});
		}

		private void OnSelectedGadgetViewModelChangedChanged ()
		{
			// Choosing the "(None)" row, or no row, sets SelectedGadget to null.
			SelectedGadget = SelectedGadgetViewModel?.Model;
		}

		private void OnSelectedGadgetChanged ()
		{
			UpdateSelectedGadgetViewModel ();
		}

		private void UpdateSelectedGadgetViewModel ()
		{
			// If the selected gadget's row has been removed, the lookup gives null. That sets
			// SelectedGadget to null, and the next lookup then matches the "(None)" row.
			InvokeOnUIThread (() => SelectedGadgetViewModel = selectableGadgetViewModels.FirstOrDefault (vm => vm.Model == SelectedGadget));
		}

		private void OnGadgetConnected (object sender, ZForceGadgetConnectionEventArgs e)
		{
			CreateAndAddSelectableGadget (e.Gadget);
			UpdateSelectedGadgetViewModel ();
		}

		private void OnGadgetDisconnected (object sender, ZForceGadgetConnectionEventArgs e)
		{
			RemoveSelectableGadget (e.Gadget);
			UpdateSelectedGadgetViewModel ();
		}
	}

	/// <summary>
	/// Row wrapper for one gadget, or for "(None)" when the model is null.
	/// </summary>
	public class SelectableZForceGadgetViewModel : ViewModelBase <IZForceGadget>
	{
		public SelectableZForceGadgetViewModel(IZForceGadget gadget) : base (gadget)
		{
		}

		public string Name => Model == null ? "(None)" : Model.Name;

		public string Port { get; private set; }

		/// <summary>
		/// The "(None)" row shows one placeholder device name in place of a device list.
		/// </summary>
		public IEnumerable <string> DeviceNames => Model == null ? new [] { "No devices available" } : Model.Devices.Select (d => d.Name);
	}
}
