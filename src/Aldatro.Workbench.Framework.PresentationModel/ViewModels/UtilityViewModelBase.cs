namespace Aldatro.Workbench.Framework.PresentationModel.ViewModels
{
    /// <summary>
    ///     Base of the utilities: the panes beside the documents, such as the workspace explorer.
    /// </summary>
    public abstract class UtilityViewModelBase : LayoutItemViewModelBase<object>, IUtilityViewModel
    {
        private bool isVisible;

        /// <summary>
        /// Utilities have no parent and no model. CanFloat and CanHide stay false until a subclass
        /// sets them.
        /// </summary>
        protected UtilityViewModelBase()
            : base(null, null)
        {
        }

        public abstract string UtilityId { get; }

        public bool IsVisible
        {
            get { return this.isVisible; }
            set { this.SetPropertyBackingField(ref this.isVisible, value); }
        }

        public bool CanFloat { get; protected set; }

        public bool CanHide { get; protected set; }
    }
}
