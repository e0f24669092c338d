/*
 * Dialog view model that collects a gadget name plus receive and transmit ids, each stored through
 * the base class's SetPropertyBackingField with its property name, while the PresentableProperty
 * attributes give each field a label, an order and a required flag.
 */
using System.ComponentModel.Composition;
using Aldatro.Common.PresentationModel.ViewModels;

namespace Aldatro.Workbench.Application.PresentationModel.ViewModels
{
	/// <summary>
	/// NonShared makes MEF build a new instance for each request, so every dialog starts from these
	/// defaults.
	/// </summary>
	[Export]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	public class AddCanGadgetDialogViewModel : DialogViewModelBase
	{
		#region Member Variables

		private int rxId;
		private int txId;
		private string name = "CAN Gadget #1";

		#endregion


		#region Constructors

		public AddCanGadgetDialogViewModel() : base("Add CAN Gadget")
		{
		}

		#endregion


		#region Observable Properties

		[PresentableProperty("Name", 1, "", IsRequired = true)]
		public string Name
		{
			get { return name; }
			set { SetPropertyBackingField(ref name, value, "Name"); }
		}

		[PresentableProperty("Rx Id", 2, "", IsRequired = true)]
		public int RxId
		{
			get { return rxId; }
			set { SetPropertyBackingField(ref rxId, value, "RxId"); }
		}

		[PresentableProperty("Tx Id", 3, "", IsRequired = true)]
		public int TxId
		{
			get { return txId; }
			set { SetPropertyBackingField(ref txId, value, "TxId"); }
		}

		#endregion
	}
}
