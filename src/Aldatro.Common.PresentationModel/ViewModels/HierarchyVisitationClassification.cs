// ReSharper disable once CheckNamespace
namespace Aldatro.Common.PresentationModel.ViewModels
{
	/// <summary>
	/// Specifies if visitation of a hierarchical view should continue, abort, and how.
	/// </summary>
	public enum HierarchyVisitationClassification
	{
		/// <summary>
		/// Include the current view model in a result, and stop the visitation process at this level for this branch.
		/// </summary>
		IncludeAndBreak,
		
		/// <summary>
		/// Include the current view model in a result, and continue the visitation process at this level for this branch.
		/// </summary>
		IncludeAndContinue,
		
		/// <summary>
		/// Exclude the current view model in a result, and stop the visitation process at this level for this branch.
		/// </summary>
		ExlcudeAndBreak,
		
		/// <summary>
		/// exclude the current view model in a result, and continue the visitation process at this level for this branch.
		/// </summary>
		ExcludeAndContinue,

		/// <summary>
		/// Abort the entire visitation process.
		/// </summary>
		Abort,
	}
}
