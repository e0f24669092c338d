/*
 * Document view for a robot measurement project item, made of two sections: a control panel
 * section and a test section. The sections are added during initialization, after the base class
 * setup has run, in the order they are listed.
 */
using System.ComponentModel.Composition;
using Aldatro.Workbench.Framework.Model.Services;
using Aldatro.Workbench.Framework.PresentationModel.ViewModels;
using Aldatro.Workbench.RobotTools.Model.ProjectItems;

namespace Aldatro.Workbench.RobotTools.PresentationModel.ViewModels
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class RobotMeasurementDocumentViewModel : SectionBasedWorkspaceNodeDocumentViewModelBase<RobotMeasurementProjectItem>
    {
        public RobotMeasurementDocumentViewModel()
        {
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();
            AddSectionViewModels
            (
                CreateSectionViewModel<RobotMeasurementControlPanelSectionViewModel>(),
                CreateSectionViewModel<RobotMeasurementTestSectionViewModel>()
            );
        }
    }
}
