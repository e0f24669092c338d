/*
 * Base of a section in a section-based document. It exposes a caption and flags for open and
 * foreground state to bindings. It can be set up after construction through Initialize, which sets
 * the parent and the model and then runs OnInitialized. DocumentViewModel gives access to the
 * owning document when the parent is one.
 */
namespace Aldatro.Workbench.Framework.PresentationModel.ViewModels
{
    using Aldatro.Common.PresentationModel.ViewModels;

    /// <summary>
    ///     Base of the sections of a section based document.
    /// </summary>
    public abstract class SectionViewModelBase<TModel> : PresentableViewModelBase<TModel>, ISectionViewModel, IViewModelInitialization<TModel>
    {
        /// <summary>
        /// Sections start open.
        /// </summary>
        private bool isOpen = true;
        private bool isInForeground;

        protected SectionViewModelBase(IHierarchicalViewModel parentViewModel, TModel model = default(TModel), string caption = null)
            : base(parentViewModel, model)
        {
            this.Caption = caption;
        }

        public string Caption { get; private set; }

        public bool IsOpen
        {
            get { return this.isOpen; }
            set { this.SetPropertyBackingField(ref this.isOpen, value); }
        }

        public bool IsInForeground
        {
            get { return this.isInForeground; }
            set { this.SetPropertyBackingField(ref this.isInForeground, value); }
        }

        protected IDocumentViewModel DocumentViewModel
        {
            // Null when the section's parent isn't a document.
            get { return this.ParentViewModel as IDocumentViewModel; }
        }

        void IViewModelInitialization<TModel>.Initialize(IHierarchicalViewModel parentViewModel, TModel model, string caption)
        {
            this.ParentViewModel = parentViewModel;
            // A null caption keeps the constructor's caption. For example, a section built with
            // "Control Panel" and initialized with null keeps that text.
            this.Caption = caption ?? this.Caption;
            this.Model = model;
            // Runs last, so overrides see the parent, caption and model already set.
            this.OnInitialized();
        }

        protected virtual void OnInitialized()
        {
        }
    }
}
