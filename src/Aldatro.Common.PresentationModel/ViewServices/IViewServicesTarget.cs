// ReSharper disable once CheckNamespace
namespace Aldatro.Common.PresentationModel.ViewServices
{
	/// <summary>
	/// The provider is set from outside after construction, so it may still be unset when first
	/// read.
	/// </summary>
	public interface IViewServicesTarget
	{
		IViewServicesProvider ViewServicesProvider { get; set; }
	}
}
