/*
 * Exported factory that ties the project type id "dg" to DiagnosticsProjectViewModel. The id
 * matches the ProjectId attribute on that view model, so both strings must change together.
 */
using System.ComponentModel.Composition;
using Aldatro.Workbench.Diagnostics.PresentationModel.ViewModels;
using Aldatro.Workbench.Framework.PresentationModel;

namespace Aldatro.Workbench.Diagnostics.PresentationModel
{
    [Export(typeof(IProjectViewModelFactory))]
    public class DiagnosticsProjectViewModelFactory : ProjectViewModelFactoryBase<DiagnosticsProjectViewModel>
    {
        public override string ProjectTypeId
        {
            get
            {
                return "dg";
            }
        }
    }
}
