/*
 * Defines a MEF-exported document view model for a FixedLedSummaryProjectItem whose content is a
 * control panel section followed by a results section.
 */
using System.ComponentModel.Composition;
using Aldatro.Workbench.Diagnostics.Model.ProjectItems;
using Aldatro.Workbench.Diagnostics.PresentationModel.ViewModels.Sections;
using Aldatro.Workbench.Framework.PresentationModel.ViewModels;

namespace Aldatro.Workbench.Diagnostics.PresentationModel.ViewModels.Documents
{
	/// <summary>
	/// NonShared makes MEF create a new instance for each import rather than one shared instance.
	/// </summary>
	[Export]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	public class FixedLedSummaryDocumentViewModel : SectionBasedWorkspaceNodeDocumentViewModelBase<FixedLedSummaryProjectItem>
	{
		public FixedLedSummaryDocumentViewModel()
			: base((IWorkspaceNodeViewModel)null, (FixedLedSummaryProjectItem)null, (string)null)
		{
		}
		
		protected override void OnInitialized()
		{
			base.OnInitialized();
			
			// Runs after base initialization; both sections are added together in one call,
			// control panel first.
			AddSectionViewModels(new ISectionViewModel[]
				{
					CreateSectionViewModel<FixedLedSummaryControlPanelSectionViewModel>(),
					CreateSectionViewModel<FixedLedSummaryResultsSectionViewModel>(),
				});
		}
	}
}
