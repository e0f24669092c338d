/*
 * Dialog view model that lists the serial ports from SerialPortHelper, plus a leading "(None)"
 * row, and keeps two selections in step. Choosing a row sets SelectedSerialPortInfo to that row's
 * model. Setting SelectedSerialPortInfo selects the row whose model matches it, on the UI thread.
 * The list is filled only once view services are available, so a selection set earlier is matched
 * only at that point.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;

using Aldatro.Common.IO;

namespace Aldatro.Common.PresentationModel.ViewModels
{
	[Export]
	[PartCreationPolicy (CreationPolicy.NonShared)]
	public class SelectSerialPortDialogViewModel : DialogViewModelBase
	{
		private SerialPortInfo selectedSerialPortInfo;

		private SelectableSerialPortViewModel selectedSerialPortViewModel;
		private readonly ObservableCollection <SelectableSerialPortViewModel> selectableSerialPortViewModels = new ObservableCollection <SelectableSerialPortViewModel> ();

		public SelectSerialPortDialogViewModel() : base ("Select Serial Port")
		{
		}

		public SerialPortInfo SelectedSerialPortInfo {
			get { return selectedSerialPortInfo; }
			set { SetPropertyBackingField (ref selectedSerialPortInfo, value, OnSelectedSerialPortInfoChanged); }
		}

		/// <summary>
		/// Setting this also sets SelectedSerialPortInfo, through
		/// OnSelectedSerialPortViewModelViewModelChanged.
		/// </summary>
		public SelectableSerialPortViewModel SelectedSerialPortViewModelViewModel {
			get { return selectedSerialPortViewModel; }
			set { SetPropertyBackingField (ref selectedSerialPortViewModel, value, OnSelectedSerialPortViewModelViewModelChanged); }
		}

		public IEnumerable <SelectableSerialPortViewModel> SelectableSerialPortViewModels => selectableSerialPortViewModels;

		protected override void OnViewServicesAvailable ()
		{
			base.OnViewServicesAvailable ();

			// The "(None)" row has a null model, so a null SelectedSerialPortInfo matches it.
			selectableSerialPortViewModels.Add (new SelectableSerialPortViewModel (null));
			
			GetSelectableSerialPorts ();
			UpdateSelectedSerialPortInfoViewModel ();
		}

		private void GetSelectableSerialPorts ()
		{
			foreach (var portInfo in SerialPortHelper.GetSerialPorts ()) {
				selectableSerialPortViewModels.Add (new SelectableSerialPortViewModel (portInfo));
			}
		}

		private void OnSelectedSerialPortViewModelViewModelChanged ()
		{
			// A null row gives a null port info.
			SelectedSerialPortInfo = selectedSerialPortViewModel?.Model;
		}

		private void OnSelectedSerialPortInfoChanged ()
		{
			UpdateSelectedSerialPortInfoViewModel ();
		}

		private void UpdateSelectedSerialPortInfoViewModel ()
		{
			// The lookup uses == on the models. When no row matches, for example a port info that
			// is not in the list, the selected row becomes null.
			InvokeOnUIThread (
				() => SelectedSerialPortViewModelViewModel = selectableSerialPortViewModels.FirstOrDefault (vm => vm.Model == SelectedSerialPortInfo));
		}
	}

	/// <summary>
	/// Row wrapper for one serial port, or for "(None)" when the model is null.
	/// </summary>
	public class SelectableSerialPortViewModel : ViewModelBase <SerialPortInfo>
	{
		public SelectableSerialPortViewModel (SerialPortInfo portInfo) : base (portInfo)
		{
		}

		public string Name => Model != null ? Model.Caption : "(None)";

		public string Port { get; private set; }
	}
}
