namespace Aldatro.Workbench.Framework.PresentationModel.ViewModels.ContextMenu
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Manages context menu categories.
    /// </summary>
    public abstract class ContextMenuCategoryManager : IContextMenuCategoryManager
    {
        private readonly List<IContextMenuCategory> categories = new List<IContextMenuCategory>();

        /// <summary>
        /// Gets categories.
        /// </summary>
        public IEnumerable<IContextMenuCategory> Categories
        {
            get
            {
                lock (this.categories)
                {
                    // Returns a copy, so callers can enumerate without holding the lock.
                    return this.categories.ToArray();
                }
            }
        }

        /// <summary>
        /// Get context menu category.
        /// </summary>
        /// <param name="name">Category name (must not be <c>null</c>).</param>
        /// <returns>
        /// An instance of <see cref="IContextMenuCategory"/> or <c>null</c>
        /// if category  was not found.
        /// </returns>
        public IContextMenuCategory GetCategory(string name)
        {
            lock (this.categories)
            {
                return this.categories.FirstOrDefault(c => string.Equals(c.Name, name));
            }
        }

        /// <summary>
        /// Create context menu category.
        /// </summary>
        /// <param name="name">Category name (must not be <c>null</c>).</param>
        /// <param name="area">Category area.</param>
        /// <returns>
        /// An instance of <see cref="IContextMenuCategory"/> to the created category.
        /// </returns>
        public IContextMenuCategory CreateCategory(string name, ContextMenuCategoryArea area)
        {
            lock (this.categories)
            {
                // GetCategory takes the same lock again. Monitor locks are reentrant, so this does
                // not deadlock, and the check and the Add happen as one step.
                if (this.GetCategory(name) != null)
                {
                    // string.Equals compares ordinally, so names differing only in case count as
                    // different categories.
                    throw new System.Exception($"Category named {name} already exists!");
                }

                var category = new ContextMenuCategory(name, area);
                this.categories.Add(category);
                return category;
            }
        }

        /// <summary>
        /// Remove context menu category.
        /// </summary>
        /// <param name="name">Category name (must not be <c>null</c>).</param>
        /// <returns>
        /// <c>true</c> if context menu category was removed, otherwise <c>false</c>.
        /// </returns>
        public bool RemoveCategory(string name)
        {
            lock (this.categories)
            {
                var category = this.GetCategory(name);
                if (category == null)
                {
                    return false;
                }

                this.categories.Remove(category);
                return true;
            }
        }

        internal IEnumerable<IContextMenuItemViewModel> GenerateContextMenuChildItemViewModels()
        {
            // The cast holds because CreateCategory only adds ContextMenuCategory instances.
            // OrderBy is stable, so categories in the same area keep their creation order.
            var itemViewModels = this.Categories
                .Cast<ContextMenuCategory>()
                .OrderBy(c => c.Area)
                .ToArray()
                .SelectMany(c => c.GenerateContextMenuItemViewModels())
                .ToArray();

            var viewModels = new List<IContextMenuItemViewModel>();

            // clean up separators
            for (var index = 0; index < itemViewModels.Length; index++)
            {
                var viewModel = itemViewModels[index];

                // do not allow separator in begin or end
                if (((index == 0) || (index == (itemViewModels.Length - 1))) && (viewModel == null))
                {
                    continue;
                }

                // do not allow two consecutive separators
                if ((index > 0) && (itemViewModels[index - 1] == null) && (viewModel == null))
                {
                    continue;
                }

                viewModels.Add(viewModel);
            }

            return viewModels;
        }
    }
}
