/*
 * Declares a named group of context menu item builders placed in one area. Each Add method returns
 * a non-null IContextMenuCategory, which allows chained calls such as
 * AddMenuItem(...).AddSeparator().
 */
namespace Aldatro.Workbench.Framework.PresentationModel.ViewModels.ContextMenu
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using JetBrains.Annotations;

    public interface IContextMenuCategory
    {
        string                                      Name { get; }
        ContextMenuCategoryArea                     Area { get; }
        IEnumerable<IContextMenuItemBuilder>        MenuItems { get; }

        /// <summary>
        /// Only the caption is required; defineChildMenuItems is given an IContextMenuItemBuilder,
        /// which as a category manager can hold nested categories for a submenu.
        /// </summary>
        [NotNull]
        IContextMenuCategory                        AddMenuItem( [NotNull]string caption, Uri iconUri = null, Action execute = null,
                                                                 Func<bool> canExecute = null,
                                                                 Action<IContextMenuItemBuilder> defineChildMenuItems = null );
        /// <summary>
        /// Same parameters as AddMenuItem, except that the action is a Func&lt;Task&gt;, the same
        /// type as the builder's ExecuteAsync.
        /// </summary>
        [NotNull]
        IContextMenuCategory                        AddAsyncMenuItem( [NotNull] string caption,
                                                                      Uri iconUri = null,
                                                                      Func<Task> executeAsync = null,
                                                                      Func<bool> canExecute = null,
                                                                      Action<IContextMenuItemBuilder> defineChildMenuItems = null );

        /// <summary>
        /// Returns the category like the Add methods, so a separator can sit between chained item
        /// calls.
        /// </summary>
        [NotNull]
        IContextMenuCategory                        AddSeparator();
    }
}
