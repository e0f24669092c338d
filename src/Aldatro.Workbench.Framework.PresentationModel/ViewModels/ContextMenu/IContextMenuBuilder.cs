/*
 * Adds nothing to the category manager. It types the builder passed to OnPopulateContextMenu.
 */
namespace Aldatro.Workbench.Framework.PresentationModel.ViewModels.ContextMenu
{
    public interface IContextMenuBuilder : IContextMenuCategoryManager
    {
    }
}
