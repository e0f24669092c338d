/*
 * Serves as a utility panel that shows at most one workspace as the single root of a tree, tracks
 * the selected node and passes double-clicks and rename requests on. Opening a node is handed to
 * an action supplied by whoever constructs the explorer. Renaming goes through the folder
 * interface of the selected node. Whether the panel can float or be hidden is read once from the
 * framework configuration module at construction.
 */
namespace Aldatro.Workbench.Application.PresentationModel.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows.Input;
    using Aldatro.Common;
    using Aldatro.Common.Configuration;
    using Aldatro.Workbench.Framework.PresentationModel;
    using Aldatro.Workbench.Framework.PresentationModel.ViewModels;

    public class WorkspaceExplorerViewModel : UtilityViewModelBase
    {
        public const string WorkspaceExplorerUtilityId = "workspace-explorer";

        /// <summary>
        /// This is a collection so RootViewModels can be bound as an enumerable; the
        /// WorkspaceViewModel setter keeps it at zero or one items.
        /// </summary>
        private readonly ObservableCollection<WorkspaceViewModel> workspaceViewModels = new ObservableCollection<WorkspaceViewModel>();
        private readonly Action<IWorkspaceNodeViewModel> onOpenNodeViewModel;
        private IWorkspaceNodeViewModel<object> selectedWorkspaceNodeViewModel;

        public WorkspaceExplorerViewModel(Action<IWorkspaceNodeViewModel> onOpenNodeViewModel, IConfigurationServices configurationServices)
        {
            this.onOpenNodeViewModel = onOpenNodeViewModel;

            this.BeginRenameCommand = DelegateCommand.Create(this.OnBeginRenameSelectedNode);

            this.CanFloat = configurationServices.GetModule<FrameworkConfiguration>().CanFloatUtility;
            this.CanHide = configurationServices.GetModule<FrameworkConfiguration>().CanHideUtility;

            this.NotifyPropertyChanged(nameof(this.CanFloat));
            this.NotifyPropertyChanged(nameof(this.CanHide));
        }

        public ICommand BeginRenameCommand { get; private set; }

        public override string UtilityId => WorkspaceExplorerUtilityId;

        public override string Caption => "Workspace Explorer";

        public override Uri SmallIconUri => null;

        public WorkspaceViewModel WorkspaceViewModel
        {
            // Returns null when no workspace is set.
            get => this.workspaceViewModels.FirstOrDefault();
            set
            {
                // Setting the same instance returns early, so the tree sees no needless clear and
                // re-add.
                if (this.WorkspaceViewModel == value)
                {
                    return;
                }

                // Clear and Add each raise collection-change events, so a bound tree rebuilds its
                // root.
                this.workspaceViewModels.Clear();

                // Assigning null leaves the collection empty, so the tree shows no root.
                if (value != null)
                {
                    this.workspaceViewModels.Add(value);
                }
            }
        }

        public IWorkspaceNodeViewModel<object> SelectedWorkspaceNodeViewModel
        {
            get => this.selectedWorkspaceNodeViewModel;
            set => this.SetPropertyBackingField(ref this.selectedWorkspaceNodeViewModel, value);
        }

        public IEnumerable<WorkspaceViewModel> RootViewModels => this.workspaceViewModels;

        public void NotifyNodeDoubleClicked(IWorkspaceNodeViewModel itemViewModel)
        {
            // With no action supplied, double-clicks do nothing.
            this.onOpenNodeViewModel?.Invoke(itemViewModel);
        }

        /// <summary>
        /// Backs BeginRenameCommand; the rename is requested through the IWorkspaceFolderViewModel
        /// interface of the current selection.
        /// </summary>
        private void OnBeginRenameSelectedNode()
        {
            ((object)this.SelectedWorkspaceNodeViewModel).As<IWorkspaceFolderViewModel>(f => f.BeginRename());
        }
    }
}
