namespace Aldatro.Workbench.Framework.PresentationModel.ViewModels.ContextMenu
{
    using System.Collections.Generic;

    /// <summary>
    /// Context menu builder.
    /// </summary>
    public class ContextMenuBuilder : ContextMenuCategoryManager, IContextMenuBuilder
    {
        /// <summary>
        /// Generate context menu item view models.
        /// </summary>
        /// <returns>Context menu item view models.</returns>
        public IEnumerable<IContextMenuItemViewModel> GenerateContextMenuItemViewModels()
        {
            // The top-level menu is the flattened item list of all categories, ordered by area,
            // with separators at the ends and in runs already dropped.
            return this.GenerateContextMenuChildItemViewModels();
        }
    }
}
