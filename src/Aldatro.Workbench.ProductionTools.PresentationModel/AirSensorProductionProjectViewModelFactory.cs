/*
 * Exports, through MEF as IProjectViewModelFactory, a factory that the base class ties to
 * ProductionToolsProjectViewModel under project type id "prod".
 */
using System.ComponentModel.Composition;
using Aldatro.Workbench.Framework.PresentationModel;
using Aldatro.Workbench.ProductionTools.PresentationModel.ViewModels;

namespace Aldatro.Workbench.ProductionTools.PresentationModel
{
    [Export(typeof(IProjectViewModelFactory))]
    public class ProductionToolsProjectViewModelFactory : ProjectViewModelFactoryBase<ProductionToolsProjectViewModel>
    {
        public override string ProjectTypeId => "prod";
    }
}
