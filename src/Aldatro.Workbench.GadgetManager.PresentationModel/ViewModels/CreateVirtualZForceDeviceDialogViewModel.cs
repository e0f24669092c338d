/*
 * A dialog view model with one required Name field, titled "Create Virtual zForce Device" through
 * the base constructor, and exported so that each import gets a new instance.
 */
namespace Aldatro.Workbench.GadgetManager.PresentationModel.ViewModels
{
	using System.ComponentModel.Composition;

	using Aldatro.Common.PresentationModel.ViewModels;

	[Export]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	public class CreateVirtualZForceDeviceDialogViewModel : DialogViewModelBase
	{
		private string name;

		public CreateVirtualZForceDeviceDialogViewModel()
			: base("Create Virtual zForce Device")
		{
		}

		[PresentableProperty("Name", 0, "", IsRequired = true)]
		public string Name
		{
			get
			{
				return this.name;
			}

			set
			{
				this.SetPropertyBackingField(ref this.name, value);
			}
		}
	}
}
