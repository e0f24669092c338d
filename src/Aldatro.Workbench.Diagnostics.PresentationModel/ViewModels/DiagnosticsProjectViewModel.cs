/*
 * View model for a diagnostics project that adds an Add submenu to its context menu. Each entry in
 * the submenu creates a new project item of one diagnostics type with a default name, through
 * CreateProjectItemAndViewModel. The NonShared creation policy gives each import its own instance.
 */
using System.ComponentModel.Composition;
using Aldatro.Workbench.Diagnostics.Model;
using Aldatro.Workbench.Diagnostics.Model.ProjectItems;
using Aldatro.Workbench.Framework.PresentationModel.Attributes;
using Aldatro.Workbench.Framework.PresentationModel.ViewModels;
using Aldatro.Workbench.Framework.PresentationModel.ViewModels.ContextMenu;

namespace Aldatro.Workbench.Diagnostics.PresentationModel.ViewModels
{
    [Export]
    [ProjectId("dg")]
    [ProjectTitle("Diagnostics")]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class DiagnosticsProjectViewModel : ProjectViewModelBase<DiagnosticsProject>
    {
        /// <summary>
        /// Registers the "add" category in the top area before the base class adds its own entries.
        /// The six items are chained on the same submenu builder, because each AddMenuItem returns
        /// a builder that the next call continues on.
        /// </summary>
        protected override void OnPopulateContextMenu(IContextMenuBuilder contextMenu)
        {
            contextMenu.ForCategory("add", ContextMenuCategoryArea.Top, addCategory =>
            {
                addCategory.AddMenuItem("Add", subMenu =>
                {
                    // The "New Discrete Sampler" entry creates an ObjectTrackerProjectItem, so the
                    // menu label and the model type have different names.
                    subMenu.AddMenuItem("New Discrete Sampler", OnAddObjectTracker)
                    .AddMenuItem("New Error Settings", OnAddErrorSettings)
                    .AddMenuItem("New Open Short Test", OnAddOpenShortTest)
                    .AddMenuItem("New Fixed LED Summary", OnAddFixedLedSummary)
                    .AddMenuItem("New IR PD Test", OnAddIrPdTest)
                    .AddMenuItem("New Lighting Control", OnAddLightingControl);
                });
            });

            base.OnPopulateContextMenu(contextMenu);
        }

        /// <summary>
        /// Each handler passes a project item type id and the default name for the new item. The
        /// menu labels are these names with "New " in front.
        /// </summary>
        private void OnAddOpenShortTest()
        {
            CreateProjectItemAndViewModel(OpenShortTestProjectItem.ProjectItemTypeId, "Open Short Test");
        }

        private void OnAddObjectTracker()
        {
            CreateProjectItemAndViewModel(ObjectTrackerProjectItem.ProjectItemTypeId, "Discrete Sampler");
        }

        private void OnAddErrorSettings()
        {
            CreateProjectItemAndViewModel(ErrorSettingsProjectItem.ProjectItemTypeId, "Error Settings");
        }

        private void OnAddLightingControl()
        {
            CreateProjectItemAndViewModel(LightingControlProjectItem.ProjectItemTypeId, "Lighting Control");
        }

        private void OnAddFixedLedSummary()
        {
            CreateProjectItemAndViewModel(FixedLedSummaryProjectItem.ProjectItemTypeId, "Fixed LED Summary");
        }

        private void OnAddIrPdTest()
        {
            CreateProjectItemAndViewModel(IrPdTestProjectItem.ProjectItemTypeId, "IR PD Test");
        }
    }

}
