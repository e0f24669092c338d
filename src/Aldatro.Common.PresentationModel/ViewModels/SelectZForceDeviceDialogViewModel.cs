using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

using Aldatro.Common.ZForce.Communication;

namespace Aldatro.Common.PresentationModel.ViewModels
{
	[Export]
	[PartCreationPolicy (CreationPolicy.NonShared)]
	public class SelectZForceDeviceDialogViewModel : DialogViewModelBase
	{
		#region Imports

		[Import]
		private ZForceManager zForceManager;

		#endregion

		private string gadgetConnectionDescriptor;
		private IZForceDigitizer selectedDevice;

		public SelectZForceDeviceDialogViewModel () : base ("Select zForce Device")
		{
		}

		public string GadgetConnectionDescriptor {
			get { return gadgetConnectionDescriptor; }
			set { SetPropertyBackingField (ref gadgetConnectionDescriptor, value, () => NotifyPropertyChanged (nameof (SelectableDevices))); }
		}

		public IZForceDigitizer SelectedDevice {
			get { return selectedDevice; }
			set { SetPropertyBackingField (ref selectedDevice, value); }
		}

		/// <summary>
		/// The digitizers of the gadget with the <see cref="GadgetConnectionDescriptor" />, none while it is not connected.
		/// </summary>
		public IEnumerable <IZForceDigitizer> SelectableDevices {
			get {
				var gadget = gadgetConnectionDescriptor == null ? null : zForceManager.GetGadgetFromConnectionDescriptor (gadgetConnectionDescriptor);
				return gadget == null ? Enumerable.Empty <IZForceDigitizer> () : gadget.Digitizers.ToArray ();
			}
		}
	}
}
