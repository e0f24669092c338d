/*
 * Lists the areas, Pinned through Bottom, that a context menu category can be assigned to.
 */
namespace Aldatro.Workbench.Framework.PresentationModel.ViewModels.ContextMenu
{
    public enum ContextMenuCategoryArea
    {
        Pinned,
        Top,
        Middle,
        BeforeDelete,
        Bottom
    }
}
