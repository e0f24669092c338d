/*
 * Manages context menu categories by name: GetCategory looks one up, CreateCategory makes one in
 * an area that defaults to Middle, and RemoveCategory reports its outcome as a bool.
 */
namespace Aldatro.Workbench.Framework.PresentationModel.ViewModels.ContextMenu
{
    using System.Collections.Generic;

    public interface IContextMenuCategoryManager
    {
        IEnumerable<IContextMenuCategory>           Categories { get; }
        IContextMenuCategory                        GetCategory( string name );
        IContextMenuCategory                        CreateCategory( string name,
                                                                    ContextMenuCategoryArea area = ContextMenuCategoryArea.Middle );
        bool                                        RemoveCategory( string name );
    }
}
