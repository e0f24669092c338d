namespace Aldatro.Workbench.Framework.PresentationModel.ViewModels.ContextMenu
{
    public enum ContextMenuCategoryArea
    {
        Top,
        Middle,
        Bottom
    }
}
