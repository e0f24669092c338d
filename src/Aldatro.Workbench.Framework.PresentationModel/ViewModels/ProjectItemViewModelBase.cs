/*
 * Base view model for a project item node whose model belongs to a project of type TProject.
 * Initialize, called through the internal operations interface, sets the model, parent node and
 * caption before child item view models are built. The rename commands toggle IsBeingRenamed, and
 * the Name setter writes to the model only when no sibling node already shows that caption.
 * Removal asks for confirmation, then closes documents and removes descendant items from the
 * project before asking the parent to drop this node. Whether removal is offered comes from
 * framework configuration, which is read once composition completes.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Aldatro.Common;
using Aldatro.Common.Configuration;
using Aldatro.Common.Extensions;
using Aldatro.Common.Model;
using Aldatro.Common.PresentationModel.ViewModels;
using Aldatro.Workbench.Framework.Model;
using Aldatro.Workbench.Framework.PresentationModel.ViewModels.ContextMenu;

namespace Aldatro.Workbench.Framework.PresentationModel.ViewModels
{
    [SuppressMessage("Microsoft.Design", "CA1005:AvoidExcessiveParametersOnGenericTypes")]
    public abstract class ProjectItemViewModelBase<TModel, TProject> : ProjectNodeViewModelBase<TModel>, IProjectItemViewModel<TModel>, IProjectItemViewModelInternalOperations where TModel : class, IProjectItem where TProject : class, IProject
    {
        /// <summary>
        /// True only while a rename is being cancelled, so any Name assignment that happens as
        /// IsBeingRenamed is switched off is dropped instead of renaming the model.
        /// </summary>
        private bool ignoreNameChanges;
        /// <summary>
        /// Starts true and is overwritten from configuration in OnCompositionCompleted;
        /// RemoveCommand's can-execute check and the context menu both read it through
        /// CanBeRemoved.
        /// </summary>
        private bool canBeRemoved = true;

        [System.ComponentModel.Composition.Import]
        private IConfigurationServices configurationServices;

        protected ProjectItemViewModelBase()
        {
            BeginRenameCommand = DelegateCommand.Create(OnBeginRename);
            EndRenameCommand = DelegateCommand.Create(OnEndRename);
            CancelRenameCommand = DelegateCommand.Create(OnCancelRename);
            RemoveCommand = DelegateCommand.Create(OnRemove, CanBeRemoved);
        }

        public TProject Project
        {
            // An explicit cast, so it throws InvalidCastException if the item's project is not a
            // TProject.
            get { return (TProject)Model.Project; }
        }

        public virtual bool IsRemovable
        {
            get { return true; }
        }

        protected override bool ShouldDisposeModel
        {
            get { return true; }
        }

        public ICommand BeginRenameCommand { get; private set; }
        public ICommand EndRenameCommand { get; private set; }
        public ICommand CancelRenameCommand { get; private set; }
        public ICommand RemoveCommand { get; private set; }

        public string Name
        {
            get { return Model.Name; }

            set
            {
                if (ignoreNameChanges)
                {
                    return;
                }

                // Sibling captions are compared case-insensitively, and this node is excluded;
                // renaming to "pump" beside a sibling captioned "Pump" shows the message and
                // leaves the model unchanged.
                if (!HasModelParentSiblingWithName(value))
                {
                    Model.As<IRenamableModel>(r => r.SetName(value));
                    NotifyPropertyChanged("Name");
                    // Caption is re-read from the model rather than taken from value, so it shows
                    // whatever name the model actually stored.
                    Caption = Model.Name;
                }
                else
                {
                    DialogServices.ShowOkMessageBox("Duplicate Project Item Name", "The item name already exists in the current project", MessageBoxImage.Exclamation);
                }
            }
        }

        public virtual void Remove()
        {
            // For each descendant item view model found, its open document is closed before the
            // item is removed from the project by id.
            foreach (var system in this.FindDescendantsOfType<IProjectItemViewModel<IProjectItem>>(true))
            {
                system.GetDocumentViewModel(false)?.Close();
                Project.RemoveItem(system.Model.Id);
            }
            // The parent is asked to drop this node only after the project items have been
            // removed.
            RequestRemoval(true);
        }

        protected override void OnPopulateContextMenu(IContextMenuBuilder contextMenu)
        {
            base.OnPopulateContextMenu(contextMenu);
            var category = contextMenu.GetOrCreateCategory("remove", ContextMenuCategoryArea.Middle);
            if (CanBeRenamed)
            {
                category.AddMenuItem("Rename", OnRename);
            }

            // Both the overridable IsRemovable and the configured flag must allow removal for the
            // menu entry to appear.
            if (IsRemovable && CanBeRemoved())
            {
                category.AddMenuItem("Remove", OnRemove);
            }
        }

        protected virtual async void OnRemove()
        {
            // The same conditions are checked again here because this method is also reachable
            // without going through the menu check.
            if (!IsRemovable || !CanBeRemoved())
            {
                return;
            }

            // Nothing is removed unless the user answers Yes.
            if (!await DialogServices.ShowYesNoMessageBox(string.Format("Remove {0}", Caption), string.Format("Are you sure that you want to remove {0}?", Caption), MessageBoxImage.Exclamation))
            {
                return;
            }

            Remove();
        }

        protected override void OnCompositionCompleted()
        {
            base.OnCompositionCompleted();
            // The imported configuration services are used here, after composition; UpdateCommands
            // then refreshes RemoveCommand's enabled state with the new flag.
            canBeRemoved = configurationServices.GetModule<FrameworkConfiguration>().CanRemoveProjectItem;
            UpdateCommands();
        }

        protected virtual async void OnRename()
        {
            // Goes through OnBeginRename so the CanBeRenamed check applies to the menu entry as
            // well.
            OnBeginRename();
        }

        private bool CanBeRemoved()
        {
            return canBeRemoved;
        }

        private bool HasModelParentSiblingWithName(string name)
        {
            var parentViewModel = ParentViewModel;
            return parentViewModel != null && parentViewModel.ChildNodeViewModels.Any(child => !ReferenceEquals(child, this) && string.Equals(child.Caption, name, StringComparison.OrdinalIgnoreCase));
        }

        private void OnBeginRename()
        {
            if (!CanBeRenamed)
            {
                return;
            }

            IsBeingRenamed = true;
        }

        private void OnEndRename()
        {
            IsBeingRenamed = false;
        }

        private void OnCancelRename()
        {
            try
            {
                ignoreNameChanges = true;
                IsBeingRenamed = false;
            }
            finally
            {
                ignoreNameChanges = false;
            }
        }

        void IProjectItemViewModelInternalOperations.Initialize(IProjectItem model, IWorkspaceNodeViewModel parentViewModel)
        {
            // Throws InvalidCastException if the model is not a TModel.
            Model = (TModel)model;

            ParentViewModel = parentViewModel;
            Caption = Model.Name;
            CanBeRenamed = Model.CanBeRenamed;

            // Runs last, after model, parent, caption and rename permission are set.
            InitializeProjectItemViewModels();
        }
    }
}
