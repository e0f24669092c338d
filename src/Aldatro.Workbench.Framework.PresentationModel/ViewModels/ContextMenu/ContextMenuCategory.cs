namespace Aldatro.Workbench.Framework.PresentationModel.ViewModels.ContextMenu
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    /// <summary>
    /// Context menu category.
    /// </summary>
    public class ContextMenuCategory : IContextMenuCategory
    {
        /// <summary>
        /// List order is display order, and a null entry stands for a separator. Every access locks
        /// on this list.
        /// </summary>
        private readonly List<ContextMenuItemBuilder> contextMenuItemBuilders = new List<ContextMenuItemBuilder>();

        /// <summary>
        /// Initializes a new instance of the <see cref="ContextMenuCategory"/> class.
        /// </summary>
        /// <param name="name">Category name (must ot be <c>null</c>).</param>
        /// <param name="area">Category area.</param>
        public ContextMenuCategory(string name, ContextMenuCategoryArea area)
        {
            this.Name = name;
            this.Area = area;
        }

        /// <summary>
        /// Gets category name.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets category area.
        /// </summary>
        public ContextMenuCategoryArea Area { get; }

        /// <summary>
        /// Gets menu items.
        /// </summary>
        public IEnumerable<IContextMenuItemBuilder> MenuItems
        {
            get
            {
                lock (this.contextMenuItemBuilders)
                {
                    // Returns a copy, so callers can enumerate while other threads add items.
                    return this.contextMenuItemBuilders.ToArray();
                }
            }
        }

        /// <summary>
        /// Add context menu item.
        /// </summary>
        /// <param name="caption">Context menu item caption (must not be <c>null</c>).</param>
        /// <param name="iconUri">Icon URI (optional).</param>
        /// <param name="execute">Method to invoke when context menu item is executed (optional).</param>
        /// <param name="canExecute">Method to check if context menu item is enabled (optional).</param>
        /// <param name="defineChildMenuItems">
        /// Callback to invoke directly after context menu item is created.
        /// The context menu item builder may be used to add child context menu items to
        /// the context menu item (optional).
        /// </param>
        /// <returns>
        /// An instance of <see cref="IContextMenuCategory"/> to the category where the item was added.
        /// </returns>
        public IContextMenuCategory AddMenuItem(
            string caption,
            Uri iconUri = null,
            Action execute = null,
            Func<bool> canExecute = null,
            Action<IContextMenuItemBuilder> defineChildMenuItems = null)
        {
            lock (this.contextMenuItemBuilders)
            {
                // A repeated caption reuses the existing builder, so child items can be added to
                // it across several calls. The ?. skips separator entries.
                var contextMenuItemBuilder = this.contextMenuItemBuilders.FirstOrDefault(c =>
                    c?.Caption == caption);

                // A new builder is created only when no item has this caption. On reuse, the icon,
                // execute and canExecute passed here are ignored.
                if (contextMenuItemBuilder == null)
                {
                    contextMenuItemBuilder = new ContextMenuItemBuilder(
                        this,
                        caption,
                        iconUri,
                        async () =>
                        {
                            execute?.Invoke();
                        },
                        canExecute);

                    this.contextMenuItemBuilders.Add(contextMenuItemBuilder);
                }

                if (defineChildMenuItems != null)
                {
                    // Runs while the lock is held. Because Monitor locks are reentrant, the
                    // callback may add further items on the same thread.
                    defineChildMenuItems(contextMenuItemBuilder);
                }
            }

            return this;
        }

        /// <summary>
        /// Add async context menu item.
        /// </summary>
        /// <param name="caption">Context menu item caption (must not be <c>null</c>).</param>
        /// <param name="iconUri">Icon URI (optional).</param>
        /// <param name="executeAsync">Method to invoke when context menu item is executed (optional).</param>
        /// <param name="canExecute">Method to check if context menu item is enabled (optional).</param>
        /// <param name="defineChildMenuItems">
        /// Callback to invoke directly after context menu item is created.
        /// The context menu item builder may be used to add child context menu items to
        /// the context menu item (optional).
        /// </param>
        /// <returns>
        /// An instance of <see cref="IContextMenuCategory"/> to the category where the item was added.
        /// </returns>
        public IContextMenuCategory AddAsyncMenuItem(
            string caption,
            Uri iconUri = null,
            Func<Task> executeAsync = null,
            Func<bool> canExecute = null,
            Action<IContextMenuItemBuilder> defineChildMenuItems = null)
        {
            lock (this.contextMenuItemBuilders)
            {
                // Unlike AddMenuItem, there is no caption lookup: each call appends a new item,
                // even for a caption already present.
                var contextMenuItemBuilder = new ContextMenuItemBuilder(this, caption, iconUri, executeAsync, canExecute);
                this.contextMenuItemBuilders.Add(contextMenuItemBuilder);

                if (defineChildMenuItems != null)
                {
                    defineChildMenuItems(contextMenuItemBuilder);
                }
            }

            return this;
        }

        /// <summary>
        /// Add separator.
        /// </summary>
        /// <returns>
        /// An instance of <see cref="IContextMenuCategory"/> to the category where the item was added.
        /// </returns>
        public IContextMenuCategory AddSeparator()
        {
            lock (this.contextMenuItemBuilders)
            {
                // Null marks a separator. GenerateContextMenuChildItemViewModels drops it at the
                // ends of the list and when it directly follows another separator.
                this.contextMenuItemBuilders.Add(null);
            }

            return this;
        }

        internal IEnumerable<IContextMenuItemViewModel> GenerateContextMenuItemViewModels()
        {
            lock (this.contextMenuItemBuilders)
            {
                // Separators pass through as null view models. ToArray builds every view model
                // before the lock is released.
                return this.contextMenuItemBuilders
                    .Select(b => b?.GenerateContextMenuItemViewModel())
                    .ToArray();
            }
        }
    }
}
