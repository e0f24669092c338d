/*
 * Project-level view model for Robot Tools projects, marked with the id "rts" and the title "Robot
 * Tools". Its context menu gets an "add" category placed before the delete area. That category
 * holds an "Add" submenu whose only entry creates a new robot measurement item. Those entries are
 * registered before the base class adds its own menu entries. A separate factory, exported as
 * IProjectViewModelFactory, reports the same "rts" type id.
 */
using System.ComponentModel.Composition;
using Aldatro.Workbench.Framework.Model.Services;
using Aldatro.Workbench.Framework.PresentationModel;
using Aldatro.Workbench.Framework.PresentationModel.Attributes;
using Aldatro.Workbench.Framework.PresentationModel.ViewModels;
using Aldatro.Workbench.Framework.PresentationModel.ViewModels.ContextMenu;
using Aldatro.Workbench.RobotTools.Model;

namespace Aldatro.Workbench.RobotTools.PresentationModel.ViewModels
{
    [ProjectId("rts")]
    [ProjectTitle("Robot Tools")]
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class RobotToolsProjectViewModel : ProjectViewModelBase<RobotToolsProject>
    {
        protected override void OnPopulateContextMenu(IContextMenuBuilder contextMenu)
        {
            contextMenu.ForCategory
            (
                "add",
                ContextMenuCategoryArea.BeforeDelete,
                addCategory =>
                    {
                        addCategory.AddMenuItem
                        (
                            "Add",
                            subMenu =>
                                {
                                    subMenu.AddMenuItem("New Robot Measurement", OnAddRobotMeasurement);
                                }
                        );
                    }
            );

            base.OnPopulateContextMenu(contextMenu);
        }

        private void OnAddRobotMeasurement()
        {
            // Uses the type id registered by the nested factory in
            // RobotMeasurementProjectItemViewModel, so the new item is shown with that view model.
            CreateProjectItemAndViewModel("rts-robotmeasurement-item", "Robot Measurement", true);
        }
    }

    [Export(typeof(IProjectViewModelFactory))]
    public class RobotToolsProjectViewModelFactory : ProjectViewModelFactoryBase<RobotToolsProjectViewModel>
    {
        /// <summary>
        /// Matches the ProjectId attribute on RobotToolsProjectViewModel.
        /// </summary>
        public override string ProjectTypeId
        {
            get { return "rts"; }
        }
    }
}
