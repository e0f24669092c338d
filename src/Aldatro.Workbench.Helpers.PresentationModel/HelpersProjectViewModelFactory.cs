/*
 * Registers with MEF as the IProjectViewModelFactory for project type "helpers", the same id
 * HelperProjectViewModel declares; the view model type comes from the generic argument.
 */
using System.ComponentModel.Composition;
using Aldatro.Workbench.Framework.PresentationModel;
using Aldatro.Workbench.Helpers.PresentationModel.ViewModels;

namespace Aldatro.Workbench.Helpers.PresentationModel
{
    [Export(typeof(IProjectViewModelFactory))]
    public class HelpersProjectViewModelFactory : ProjectViewModelFactoryBase<HelperProjectViewModel>
    {
        public override string ProjectTypeId
        {
            get { return "helpers"; }
        }
    }
}
