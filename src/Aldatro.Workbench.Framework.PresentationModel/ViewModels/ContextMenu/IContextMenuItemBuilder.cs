/*
 * Describes one context menu item as it is built, with a required caption and a settable icon,
 * async action and enable check. Because it is also a category manager, an item can hold
 * categories of child items, which is how submenus nest.
 */
namespace Aldatro.Workbench.Framework.PresentationModel.ViewModels.ContextMenu
{
    using System;
    using System.Threading.Tasks;
    using JetBrains.Annotations;

    public interface IContextMenuItemBuilder : IContextMenuCategoryManager
    {
        [NotNull]
        string                                      Caption { get; set; }
        Uri                                         Icon { get; set; }
        Func<Task>                                  ExecuteAsync { get; set; }
        Func<bool>                                  CanExecute { get; set; }

        void                                        Remove();
    }
}
