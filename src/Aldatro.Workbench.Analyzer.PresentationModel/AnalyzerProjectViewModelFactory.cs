/*
 * Exported as an IProjectViewModelFactory, it ties the analyzer project type id to
 * AnalyzerProjectViewModel, which is passed to the generic base as the view model type.
 */
using System.ComponentModel.Composition;
using Aldatro.Workbench.Analyzer.Model;
using Aldatro.Workbench.Analyzer.PresentationModel.ViewModels;
using Aldatro.Workbench.Framework.PresentationModel;

namespace Aldatro.Workbench.Analyzer.PresentationModel
{
    [Export(typeof(IProjectViewModelFactory))]
    public class AnalyzerProjectViewModelFactory : ProjectViewModelFactoryBase<AnalyzerProjectViewModel>
    {
        public override string ProjectTypeId
        {
            get { return AnalyzerProjectConstants.ProjectId; }
        }
    }
}
