namespace Aldatro.Workbench.Framework.PresentationModel.ViewModels.ContextMenu
{
    using System;
    using System.Threading.Tasks;

    /// <summary>
    /// Builder for context menu items.
    /// </summary>
    public class ContextMenuItemBuilder : ContextMenuCategoryManager, IContextMenuItemBuilder
    {
        private readonly ContextMenuCategory category;

        /// <summary>
        /// Initializes a new instance of the <see cref="ContextMenuItemBuilder"/> class.
        /// </summary>
        /// <param name="category">Context menu category the item belongs to (must not be <c>null</c>).</param>
        /// <param name="caption">Item caption (must not be <c>null</c>).</param>
        /// <param name="icon">Item icon (allowed to be <c>null</c>).</param>
        /// <param name="executeAsync">
        /// Method to invoke when item is executed (allowed to be <c>null</c>).
        /// </param>
        /// <param name="canExecute">
        /// Method to check if item can execute (allowed to be <c>null</c>).
        /// </param>
        public ContextMenuItemBuilder(ContextMenuCategory category, string caption, Uri icon, Func<Task> executeAsync, Func<bool> canExecute)
        {
            this.category = category;
            this.Caption = caption;
            this.Icon = icon;
            this.ExecuteAsync = executeAsync;
            this.CanExecute = canExecute;
        }

        /// <summary>
        /// The owning category.
        /// </summary>
        public IContextMenuCategory Category
        {
            get
            {
                return this.category;
            }
        }

        /// <summary>
        /// Gets or sets caption.
        /// </summary>
        public string Caption { get; set; }

        /// <summary>
        /// Gets or sets icon.
        /// </summary>
        public Uri Icon { get; set; }

        /// <summary>
        /// Gets or sets method to invoke asynchronously when item is executed.
        /// </summary>
        public Func<Task> ExecuteAsync { get; set; }

        /// <summary>
        /// Gets or sets method to check if item is enabled.
        /// </summary>
        public Func<bool> CanExecute { get; set; }

        /// <summary>
        /// Remove context menu item.
        /// </summary>
        public void Remove()
        {
        }

        internal IContextMenuItemViewModel GenerateContextMenuItemViewModel()
        {
            // Properties are read when the view model is generated, so changes made to them after
            // the item was added appear in the next generated menu.
            var viewModel = new ContextMenuItemViewModel(this.Caption, this.Icon, this.ExecuteAsync, this.CanExecute);
            // Each item is itself a category manager, so its submenu is grouped by area and
            // cleaned of separators by the same rules as the top-level menu.
            var children = this.GenerateContextMenuChildItemViewModels();

            foreach (var child in children)
            {
                // Children are added in the generated order, so the submenu follows the area order
                // of its categories.
                viewModel.Add(child);
            }

            return viewModel;
        }
    }
}
