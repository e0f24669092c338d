/*
 * Defines a MEF-exported document view model for an OpenShortTestProjectItem, built from a control
 * panel section and an open/short test section.
 */
using System.ComponentModel.Composition;
using Aldatro.Workbench.Diagnostics.Model.ProjectItems;
using Aldatro.Workbench.Diagnostics.PresentationModel.ViewModels.Sections;
using Aldatro.Workbench.Framework.PresentationModel.ViewModels;

namespace Aldatro.Workbench.Diagnostics.PresentationModel.ViewModels.Documents
{
	[Export]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	public class OpenShortTestDocumentViewModel : SectionBasedWorkspaceNodeDocumentViewModelBase<OpenShortTestProjectItem>
	{
		/// <summary>
		/// MEF calls this parameterless constructor; the node, project item and string reach the
		/// base as null.
		/// </summary>
		public OpenShortTestDocumentViewModel()
			: base((IWorkspaceNodeViewModel)null, (OpenShortTestProjectItem)null, (string)null)
		{
		}
		
		protected override void OnInitialized()
		{
			base.OnInitialized();

			// Sections are created only after base initialization, then added in one call, control
			// panel first.
			AddSectionViewModels(new ISectionViewModel[]
				{
					CreateSectionViewModel<OpenShortTestControlPanelSectionViewModel>(),
					CreateSectionViewModel<OpenShortTestSectionViewModel>(),
				});
		}
	}
}
