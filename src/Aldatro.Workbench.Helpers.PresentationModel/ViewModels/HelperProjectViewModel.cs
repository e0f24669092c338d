/*
 * Project view model for the "helpers" project type, created anew for each import by MEF
 * (NonShared). Its context menu adds a pinned "add" category with an Add submenu holding "New
 * Message Generator". That entry creates a project item of type "message-generator-project-item",
 * the id the MessageGeneratorProjectItemViewModel factory registers, which links the menu to the
 * message generator document.
 */
using Aldatro.Workbench.Framework.PresentationModel;
using Aldatro.Workbench.Framework.PresentationModel.Attributes;
using Aldatro.Workbench.Framework.PresentationModel.ViewModels;
using Aldatro.Workbench.Framework.PresentationModel.ViewModels.ContextMenu;
using Aldatro.Workbench.Helpers.Model;
using System.ComponentModel.Composition;

namespace Aldatro.Workbench.Helpers.PresentationModel.ViewModels
{
    [Export, PartCreationPolicy(CreationPolicy.NonShared)]
    [ProjectId("helpers")]
    [ProjectTitle("Helper Tools")]
    public class HelperProjectViewModel : ProjectViewModelBase<HelperProject>
    {
        protected override void OnPopulateContextMenu(IContextMenuBuilder contextMenu)
        {
            contextMenu.ForCategory("add", ContextMenuCategoryArea.Pinned,
                addCategory => addCategory.AddMenuItem("Add", subMenu =>
                {
                    subMenu.AddMenuItem("New Message Generator", OnCreateMessageGeneratorViewModel);
                }));
            base.OnPopulateContextMenu(contextMenu);
        }

        private void OnCreateMessageGeneratorViewModel()
        {
            CreateProjectItemAndViewModel("message-generator-project-item", "Message Generator");
        }
    }
}
