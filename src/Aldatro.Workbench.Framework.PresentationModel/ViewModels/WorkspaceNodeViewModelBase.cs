/*
 * Base of a node in the workspace tree view. It keeps its child nodes, lazily creates and caches
 * the document the node opens, and builds a fresh context menu on every request. Children join
 * through AddChildNodeViewModel, which subscribes to their RemovalRequested event. When a child
 * calls RequestRemoval, this parent detaches it, notifies it and disposes it if asked. The cached
 * document is dropped when it raises Closed, so the next GetDocumentViewModel call creates a new
 * one.
 */
namespace Aldatro.Workbench.Framework.PresentationModel.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using Aldatro.Common.PresentationModel.ViewModels;
    using Aldatro.Workbench.Framework.Model;
    using Aldatro.Workbench.Framework.PresentationModel.ViewModels.ContextMenu;

    /// <summary>
    ///     Base of the nodes of the workspace tree: workspace, folders, projects and project items.
    /// </summary>
    public abstract class WorkspaceNodeViewModelBase<TModel> : HierarchicalViewModelBase<TModel>, IWorkspaceNodeViewModel<TModel>
        where TModel : class, IWorkspaceNode
    {
        /// <summary>
        /// The tree's child nodes. Removing a child takes it out of this list and also calls
        /// RemoveChildViewModel on the base class.
        /// </summary>
        private readonly ObservableCollection<INodeViewModel> childNodeViewModels = new ObservableCollection<INodeViewModel>();
        private string caption;
        private bool isExpanded;
        private bool isBeingRenamed;
        /// <summary>
        /// Null until the document is first requested, and null again after it closes.
        /// </summary>
        private IDocumentViewModel documentViewModel;

        protected WorkspaceNodeViewModelBase(IWorkspaceNodeViewModel parentViewModel, TModel model, string caption)
            : base(parentViewModel, model)
        {
            this.caption = caption;
        }

        public event EventHandler<NodeViewModelRemovalRequestedEventArgs> RemovalRequested;

        public string Id
        {
            get { return this.Model.Id; }
        }

        /// <summary>
        /// Hides the base property to narrow its type. A parent that isn't a workspace node reads
        /// as null.
        /// </summary>
        public new IWorkspaceNodeViewModel ParentViewModel
        {
            get { return base.ParentViewModel as IWorkspaceNodeViewModel; }
            protected set { base.ParentViewModel = value; }
        }

        public string Caption
        {
            get { return this.caption; }
            protected set { this.SetPropertyBackingField(ref this.caption, value); }
        }

        public virtual Uri SmallIconUri
        {
            get { return null; }
        }

        /// <summary>
        ///     Gets a value indicating whether the node opens a document, that is, overrides <see cref="CreateDocumentViewModel()" />.
        /// </summary>
        public bool IsViewable
        {
            // A delegate bound to a virtual method points at the most derived override. Its
            // declaring type is therefore this base class only when no subclass overrides the
            // parameterless CreateDocumentViewModel.
            get { return new Func<IDocumentViewModel>(this.CreateDocumentViewModel).Method.DeclaringType != typeof(WorkspaceNodeViewModelBase<TModel>); }
        }

        public bool IsExpanded
        {
            get { return this.isExpanded; }
            set
            {
                // The hook runs only on an actual change.
                if (this.SetPropertyBackingField(ref this.isExpanded, value))
                {
                    this.OnIsExpandedChanged();
                }
            }
        }

        public bool IsLeaf
        {
            // Counts tree children only. It has no setter, so its change is raised explicitly
            // whenever a child is added or removed.
            get { return this.childNodeViewModels.Count == 0; }
        }

        public bool CanBeRenamed { get; protected set; }

        public bool IsBeingRenamed
        {
            get { return this.isBeingRenamed; }
            protected set { this.SetPropertyBackingField(ref this.isBeingRenamed, value); }
        }

        public IEnumerable<INodeViewModel> ChildNodeViewModels
        {
            get { return this.childNodeViewModels; }
        }

        public IEnumerable<ISectionViewModel> SectionViewModels
        {
            // Sections come from the base class's child view models, not from the tree children.
            get { return this.ChildViewModels.OfType<ISectionViewModel>(); }
        }

        /// <summary>
        ///     Gets the context menu of the node, built anew each time it opens.
        /// </summary>
        public IEnumerable<IContextMenuItemViewModel> ContextMenuItemViewModels
        {
            get
            {
                // A new builder on every read, so the menu reflects the node's current state as
                // OnPopulateContextMenu fills it.
                var builder = new ContextMenuBuilder();
                this.OnPopulateContextMenu(builder);
                return builder.GenerateContextMenuItemViewModels();
            }
        }

        public INodeViewModel FindNodeViewModel(string nodeId)
        {
            // Searches depth first, checking this node before its children, and returns the first
            // match. Returns null when no node in the subtree has the id.
            if (this.Id == nodeId)
            {
                return this;
            }

            return this.childNodeViewModels.Select(c => c.FindNodeViewModel(nodeId)).FirstOrDefault(n => n != null);
        }

        public IDocumentViewModel GetDocumentViewModel(bool createIfNotExists = true)
        {
            // With createIfNotExists set to false, this returns the cached document, or null,
            // without creating one.
            if (this.documentViewModel == null && createIfNotExists)
            {
                this.documentViewModel = this.CreateDocumentViewModel();
                // A null result isn't cached, so the next call tries to create the document again.
                if (this.documentViewModel != null)
                {
                    this.documentViewModel.Closed += this.OnDocumentViewModelClosed;
                }
            }

            return this.documentViewModel;
        }

        /// <summary>
        ///     Adds a node whose parent view model is already this one to the child nodes.
        /// </summary>
        public void AddChildNodeViewModel(INodeViewModel nodeViewModel)
        {
            // The child's parent view model must already be this node, because this method doesn't
            // set it.
            this.childNodeViewModels.Add(nodeViewModel);
            nodeViewModel.RemovalRequested += this.OnChildNodeViewModelRemovalRequested;
            nodeViewModel.NotifyAddedToParentViewModel();
            // IsLeaf may have just turned false.
            this.NotifyPropertyChanged(nameof(this.IsLeaf));
        }

        public void NotifyAddedToParentViewModel()
        {
            this.NotifyPropertyChanged(nameof(this.ParentViewModel));
        }

        public void NotifyRemovedFromParentViewModel()
        {
            this.NotifyPropertyChanged(nameof(this.ParentViewModel));
        }

        protected void AddChildNodeViewModels(params INodeViewModel[] nodeViewModels)
        {
            foreach (var nodeViewModel in nodeViewModels)
            {
                this.AddChildNodeViewModel(nodeViewModel);
            }
        }

        protected void RequestRemoval(bool shouldDispose)
        {
            // Nothing happens when no parent has subscribed, for example on a node that was never
            // added through AddChildNodeViewModel.
            this.RemovalRequested?.Invoke(this, new NodeViewModelRemovalRequestedEventArgs(shouldDispose));
        }

        protected virtual IDocumentViewModel CreateDocumentViewModel()
        {
            return null;
        }

        protected TDocumentViewModel CreateDocumentViewModel<TDocumentViewModel>()
            where TDocumentViewModel : class, IDocumentViewModel, IViewModelInitialization<TModel>
        {
            // Passes this node as the parent, along with its current caption. For a
            // DocumentViewModelBase, the document's DocumentId and SmallIconUri then come from
            // this node.
            return this.ViewModelFactory.CreateViewModel<TDocumentViewModel, TModel>(this, this.Model, this.Caption);
        }

        protected virtual void OnIsExpandedChanged()
        {
        }

        protected virtual void OnPopulateContextMenu(IContextMenuBuilder contextMenu)
        {
        }

        private void OnChildNodeViewModelRemovalRequested(object sender, NodeViewModelRemovalRequestedEventArgs e)
        {
            var nodeViewModel = (INodeViewModel)sender;
            // Unsubscribed first, so a later request from the same child is no longer handled by
            // this parent.
            nodeViewModel.RemovalRequested -= this.OnChildNodeViewModelRemovalRequested;
            this.childNodeViewModels.Remove(nodeViewModel);
            this.RemoveChildViewModel(nodeViewModel);
            // The child is told only after it has left both collections. It is disposed last, if
            // asked, so disposal runs on a node that is already detached.
            nodeViewModel.NotifyRemovedFromParentViewModel();
            this.NotifyPropertyChanged(nameof(this.IsLeaf));

            if (e.ShouldDispose)
            {
                nodeViewModel.Dispose();
            }
        }

        private void OnDocumentViewModelClosed(object sender, EventArgs e)
        {
            // Unsubscribes and clears the cache, so the next GetDocumentViewModel call builds a
            // new document.
            this.documentViewModel.Closed -= this.OnDocumentViewModelClosed;
            this.documentViewModel = null;
        }
    }
}
