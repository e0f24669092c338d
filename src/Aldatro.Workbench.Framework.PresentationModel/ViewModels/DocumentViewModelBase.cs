namespace Aldatro.Workbench.Framework.PresentationModel.ViewModels
{
    using System;
    using Aldatro.Common.PresentationModel.ViewModels;

    /// <summary>
    ///     Base of the documents: the dashboard and the documents that workspace nodes open.
    /// </summary>
    public abstract class DocumentViewModelBase<TModel> : LayoutItemViewModelBase<TModel>, IDocumentViewModel, IViewModelInitialization<TModel>
    {
        private string caption;

        protected DocumentViewModelBase(IHierarchicalViewModel parentViewModel, TModel model, string caption)
            : base(parentViewModel, model)
        {
            this.caption = caption;
        }

        /// <summary>
        ///     Gets the document identifier: the identifier of the workspace node that opened the document.
        /// </summary>
        public virtual string DocumentId
        {
            // Null when there is no parent or the parent is not an INodeViewModel.
            get { return (this.ParentViewModel as INodeViewModel)?.Id; }
        }

        public override string Caption
        {
            get { return this.caption; }
        }

        public override Uri SmallIconUri
        {
            get { return (this.ParentViewModel as IWorkspaceNodeViewModel)?.SmallIconUri; }
        }

        /// <summary>
        /// Lets a factory construct the document first and supply parent, caption and model
        /// afterwards. OnInitialized runs last, so overrides see all three set.
        /// </summary>
        void IViewModelInitialization<TModel>.Initialize(IHierarchicalViewModel parentViewModel, TModel model, string caption)
        {
            this.ParentViewModel = parentViewModel;
            this.caption = caption;
            this.Model = model;
            this.OnInitialized();
        }

        protected virtual void OnInitialized()
        {
        }
    }
}
