/*
 * Main window view model of the workbench. It owns the open document and utility panes, the
 * current workspace (held through the workspace explorer), and the commands behind the menus and
 * toolbar. After composition, OnCompositionCompleted reads configuration and builds the child view
 * models. When view services arrive, OnViewServicesAvailable hooks the window events, opens the
 * default panes and may load a workspace from the command line or the recent list. Create, open
 * and close flows first confirm with CheckIfWorkspaceIsOpenAndShouldBeClosed or
 * CheckAndPromptForSave, then call CloseWorkspace, and loading restores the saved docking layout
 * through OpenContent.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Aldatro.Common.Configuration;
using Aldatro.Common.Extensions;
using Aldatro.Common.Logging;
using Aldatro.Common.PresentationModel.ViewModels;
using Aldatro.Common.PresentationModel.ViewServices;
using Aldatro.Common.Utils;
using Aldatro.Workbench.Application.Model;
using Aldatro.Workbench.Application.PresentationModel.ViewServices;
using Aldatro.Workbench.Framework.Model;
using Aldatro.Workbench.Framework.Model.GadgetModel.Services;
using Aldatro.Workbench.Framework.Model.Services;
using Aldatro.Workbench.Framework.PresentationModel;
using Aldatro.Workbench.Framework.PresentationModel.ViewModels;

namespace Aldatro.Workbench.Application.PresentationModel.ViewModels
{
    /// <summary>
    /// Exported under both its own class and IWorkbenchServices, so it can be imported by either
    /// contract.
    /// </summary>
    [Export]
    [Export(typeof (IWorkbenchServices))]
    public class WorkbenchWindowViewModel : HierarchicalViewModelBase<object>, IWorkbenchServices
    {
        /// <summary>
        /// Read from the entry assembly in OnCompositionCompleted and used for the window title and
        /// the About dialog.
        /// </summary>
        private Version version;
        private string informationalVersion;
        /// <summary>
        /// Backing field for ActiveDocumentViewModel; go through the property so the IsActive flags
        /// of the old and new documents stay in step.
        /// </summary>
        private IDocumentViewModel activeDocumentViewModel;

        /// <summary>
        /// Set by composition after construction, so these are not usable in the constructor; setup
        /// that reads them lives in OnCompositionCompleted.
        /// </summary>
        [Import] private IWorkspaceServices workspaceServices;
        [Import] private IProjectServices projectServices;
        [Import] private IConfigurationServices configurationServices;
        [Import] private IVirtualGadgetServices virtualGadgetServices;

        /// <summary>
        /// Default to true and are overwritten from WorkbenchApplicationConfiguration in
        /// OnCompositionCompleted.
        /// </summary>
        public bool ToolBarMenuItemNewEnabled { get; private set; } = true;
        public bool ToolBarMenuItemRestoreDefaultLayoutEnabled { get; private set; } = true;
        public bool ToolBarMenuItemCloseAllDocumentsEnabled { get; private set; } = true;
        public bool ToolBarMenuItemViewEnabled { get; private set; } = true;

        private bool isUiLoaded;
        /// <summary>
        /// Set by OnExit before it closes the window, so OnWindowClosing lets that close through
        /// instead of cancelling it and prompting a second time.
        /// </summary>
        private bool isClosing;

        /// <summary>
        /// Utility panes that have been opened at least once. Closing a utility only logs, so it
        /// stays in this list and OpenUtility finds and re-shows it next time.
        /// </summary>
        private readonly ObservableCollection<IUtilityViewModel> utilityViewModels = new ObservableCollection<IUtilityViewModel>();
        /// <summary>
        /// Order here is tab order: OpenDashboard inserts at index 0 and other documents are
        /// appended.
        /// </summary>
        private readonly ObservableCollection<IDocumentViewModel> documentViewModels = new ObservableCollection<IDocumentViewModel>();
        /// <summary>
        /// Every utility that can be opened, keyed by UtilityId. ToDictionary throws if two
        /// utilities share an id. The literal ids in OpenWorkspaceExplorer and its siblings must
        /// match these keys, or OpenUtility returns null.
        /// </summary>
        private Dictionary<string, IUtilityViewModel> availableUtilityViewModelsById = new Dictionary<string, IUtilityViewModel>();

        /// <summary>
        /// Starts as an empty array so it can be enumerated even when no factory is imported.
        /// </summary>
        [ImportMany(typeof (IProjectViewModelFactory))] private IEnumerable<IProjectViewModelFactory> projectViewModelFactories = new IProjectViewModelFactory[0];

        /// <summary>
        /// Only creates the commands. SaveWorkspace, CloseWorkspace and CloseAllDocuments get
        /// enabling predicates, which depend on Workspace and documentViewModels.
        /// </summary>
        public WorkbenchWindowViewModel() : base()
        {
            CreateWorkspaceCommand = CreateCommand(OnCreateWorkspace);
            OpenWorkspaceCommand = CreateCommand(OnOpenWorkspace);
            SaveWorkspaceCommand = CreateCommand(OnSaveWorkspace, CanSaveWorkspace);
            CloseWorkspaceCommand = CreateCommand(OnCloseWorkspace, CanCloseWorkspace);
            CloseAllDocumentsCommand = CreateCommand(OnCloseAllDocuments, CanCloseAllDocuments);
            ExitCommand = CreateCommand(OnExit);

            OpenDashboardCommand = CreateCommand(OnOpenDashboard);
            OpenWorkspaceExplorerCommand = CreateCommand(OnOpenWorkspaceExplorer);
            OpenZForceExplorerCommand = CreateCommand(OnOpenZForceExplorer);
            OpenNotificationManagerCommand = CreateCommand(OnOpenNotificationManager);
            RestoreDefaultLayoutCommand = CreateCommand(OnLoadDefaultWorkspaceLayout);

            OpenAboutDialogCommand = CreateCommand(OnOpenAboutDialogCommand);
        }


        protected override void OnCompositionCompleted()
        {
            version = Assembly.GetEntryAssembly().GetName().Version;
            informationalVersion = Assembly.GetEntryAssembly().GetCustomAttribute<AssemblyInformationalVersionAttribute>().InformationalVersion;

            var appConfig = configurationServices.GetModule<ApplicationConfiguration>();
            Title = $"{appConfig.Title} ({version.Major}.{version.Minor}.{version.Build})";

            // The status bar and quick access bar are created only when enabled in configuration;
            // otherwise their properties stay null.
            if (configurationServices.GetModule<WorkbenchApplicationConfiguration>().StatusBarEnabled)
            {
                StatusBarViewModel = ViewModelFactory.CreateViewModel<StatusBarViewModel>(vm => vm.Setup(this));
            }

            if (configurationServices.GetModule<WorkbenchApplicationConfiguration>().QuickAccessBarEnabled)
            {
                QuickAccessBarViewModel = ViewModelFactory.CreateViewModel<QuickAccessBarViewModel>(vm => vm.Setup(this));
            }

            NotificationPopupListViewModel = this.ViewModelFactory.CreateViewModel<NotificationPopupListViewModel>();

            ToolBarMenuItemNewEnabled = configurationServices.GetModule<WorkbenchApplicationConfiguration>().ToolBarMenuItemNewEnabled;
            ToolBarMenuItemRestoreDefaultLayoutEnabled = configurationServices.GetModule<WorkbenchApplicationConfiguration>().ToolBarMenuItemRestoreDefaultLayoutEnabled;
            ToolBarMenuItemCloseAllDocumentsEnabled = configurationServices.GetModule<WorkbenchApplicationConfiguration>().ToolBarMenuItemCloseAllDocumentsEnabled;
            ToolBarMenuItemViewEnabled = configurationServices.GetModule<WorkbenchApplicationConfiguration>().ToolBarMenuItemViewEnabled;

            // A single dashboard instance is reused for the whole session.
            // OnDocumentViewModelClosed never disposes it, so its OpenRecentWorkspace subscription
            // lasts until DisposeManaged.
            DashboardViewModel = ViewModelFactory.CreateViewModel<DashboardViewModel>();
            DashboardViewModel.OpenRecentWorkspace += OnOpenRecentWorkspace;

            // The assignments inside the array initializer both set the public properties and
            // collect the three utilities for the lookup below. The explorer receives
            // OnOpenWorkspaceNodeDocument as its open callback.
            var viewModels = new IUtilityViewModel[]
            {
                WorkspaceExplorerViewModel = new WorkspaceExplorerViewModel(OnOpenWorkspaceNodeDocument, configurationServices),
                ZForceExplorerViewModel = ViewModelFactory.CreateViewModel<ZForceExplorerViewModel>(),
                NotificationManagerViewModel = ViewModelFactory.CreateViewModel<NotificationManagerViewModel>()
            };

            availableUtilityViewModelsById = viewModels.ToDictionary(vm => vm.UtilityId);

            virtualGadgetServices.CreateGadgetRequested += OnCreateGadgetRequested;
        }

        /// <summary>
        /// The dialog is prefilled with the requested descriptor. Only OK completes the request,
        /// using the possibly edited name and description; on cancel the service is not called
        /// back. The dialog is disposed either way.
        /// </summary>
        private async void OnCreateGadgetRequested(object sender, string connectionDescriptor)
        {
            using (var dialogViewModel = ViewModelFactory.CreateViewModel<CreateVirtualZForceGadgetDialogViewModel>())
            {
                dialogViewModel.ConnectionDescription = connectionDescriptor;
                if (await DialogServices.ShowDialog(dialogViewModel, "Gadget Settings", true, false, "OK"))
                {
                    virtualGadgetServices.CompleteCreateGadgetRequest(dialogViewModel.Name, dialogViewModel.ConnectionDescription);
                }
            }
        }

        /// <summary>
        /// Removes the two subscriptions made in OnCompositionCompleted. The window event handlers
        /// are removed in CloseApplication instead.
        /// </summary>
        protected override void DisposeManaged()
        {
            virtualGadgetServices.CreateGadgetRequested -= OnCreateGadgetRequested;

            DashboardViewModel.OpenRecentWorkspace -= OnOpenRecentWorkspace;
            base.DisposeManaged();
        }

        public ICommand CreateWorkspaceCommand { get; private set; }
        public ICommand OpenWorkspaceCommand { get; private set; }
        public ICommand SaveWorkspaceCommand { get; private set; }
        public ICommand CloseWorkspaceCommand { get; private set; }
        public ICommand CloseAllDocumentsCommand { get; private set; }
        public ICommand ExitCommand { get; private set; }

        public ICommand OpenDashboardCommand { get; private set; }
        public ICommand OpenWorkspaceExplorerCommand { get; private set; }
        public ICommand OpenZForceExplorerCommand { get; private set; }
        public ICommand OpenNotificationManagerCommand { get; private set; }
        public ICommand RestoreDefaultLayoutCommand { get; private set; }

        public ICommand OpenAboutDialogCommand { get; private set; }

        /// <summary>
        /// Raises change notification through SetPropertyBackingField and turns true once view
        /// services are available.
        /// </summary>
        public bool IsUILoaded
        {
            get { return isUiLoaded; }
            private set { SetPropertyBackingField(ref isUiLoaded, value); }
        }

        public string Title { get; private set; }

        /// <summary>
        /// Nothing is stored here. The value comes from the explorer's current WorkspaceViewModel,
        /// so it is null while no workspace is open. The setter wraps the model in a new
        /// WorkspaceViewModel whose callbacks route the tree's actions back to this class.
        /// CloseWorkspace clears the explorer directly rather than assigning null here.
        /// </summary>
        public IWorkspace Workspace
        {
            get { return WorkspaceExplorerViewModel.WorkspaceViewModel?.Model; }
            private set
            {
                var callbacks = new WorkspaceViewModelCallbacks
                {
                    OnClose = OnCloseWorkspace,
                    OnCreateProject = OnCreateProject,
                    OnAddExistingProject = OnAddExistingProject,
                    OnCreateWorkspaceFolder = OnCreateWorkspaceFolder
                };

                WorkspaceExplorerViewModel.WorkspaceViewModel = new WorkspaceViewModel(value, projectViewModelFactories, callbacks, configurationServices);
            }
        }

        public StatusBarViewModel StatusBarViewModel { get; private set; }
        public QuickAccessBarViewModel QuickAccessBarViewModel { get; private set; }
        public DashboardViewModel DashboardViewModel { get; private set; }
        public WorkspaceExplorerViewModel WorkspaceExplorerViewModel { get; private set; }
        public ZForceExplorerViewModel ZForceExplorerViewModel { get; private set; }
        public NotificationManagerViewModel NotificationManagerViewModel { get; private set; }
        public NotificationPopupListViewModel NotificationPopupListViewModel { get; private set; }

        public WorkspaceViewModel WorkspaceViewModel => WorkspaceExplorerViewModel.WorkspaceViewModel;
        public IWorkspaceNodeViewModel SelectedWorkspaceNodeViewModel => WorkspaceExplorerViewModel.SelectedWorkspaceNodeViewModel;
        /// <summary>
        /// Null whenever the current selection is not a folder node.
        /// </summary>
        public IWorkspaceFolderViewModel SelectedWorkspaceFolderViewModel => SelectedWorkspaceNodeViewModel as IWorkspaceFolderViewModel;

        /// <summary>
        /// Switching from A to B sets A.IsActive to false and B.IsActive to true. Setting null only
        /// deactivates A, and assigning the current value changes nothing.
        /// </summary>
        public IDocumentViewModel ActiveDocumentViewModel
        {
            get { return activeDocumentViewModel; }
            set
            {
                // Captured before SetPropertyBackingField overwrites the field, so the previous
                // document can be deactivated.
                var current = activeDocumentViewModel;

                // SetPropertyBackingField returns false when the value is unchanged, so
                // re-assigning the same document leaves both flags alone.
                if (!SetPropertyBackingField(ref activeDocumentViewModel, value))
                {
                    return;
                }

                if (current != null)
                {
                    current.IsActive = false;
                }

                if (activeDocumentViewModel == null)
                {
                    return;
                }

                activeDocumentViewModel.IsActive = true;
            }
        }

        public IEnumerable<IDocumentViewModel> DocumentViewModels => documentViewModels;
        public IEnumerable<IUtilityViewModel> UtilityViewModels => utilityViewModels;

        /// <summary>
        /// Looked up again on each access rather than cached.
        /// </summary>
        private ILayoutViewServices LayoutViewServices => GetViewServices<ILayoutViewServices>();


        /// <summary>
        /// Returns the explorer property whether or not OpenUtility found it; the same holds for
        /// the two methods below.
        /// </summary>
        public WorkspaceExplorerViewModel OpenWorkspaceExplorer(bool makeActive = true)
        {
            OpenUtility("workspace-explorer", makeActive);
            return WorkspaceExplorerViewModel;
        }

        public ZForceExplorerViewModel OpenZForceExplorer(bool makeActive = true)
        {
            OpenUtility("zforce-explorer", makeActive);
            return ZForceExplorerViewModel;
        }

        public NotificationManagerViewModel OpenNotificationManager(bool makeActive = true)
        {
            OpenUtility("notification-manager", makeActive);
            return NotificationManagerViewModel;
        }

        /// <summary>
        /// If the dashboard is already open, it is only activated, and only when makeActive is set.
        /// Otherwise it is inserted at index 0 so it becomes the first tab.
        /// </summary>
        public DashboardViewModel OpenDashboard(bool makeActive = true)
        {
            if (documentViewModels.Contains(DashboardViewModel))
            {
                if (makeActive)
                {
                    ActiveDocumentViewModel = DashboardViewModel;
                }
            }
            else
            {
                AddDocumentViewModel(DashboardViewModel, 0, makeActive);
            }

            return DashboardViewModel;
        }

        /// <summary>
        /// Reuses an open pane with this id, or else adds the registered one. An unknown id returns
        /// null without changing anything. IsVisible is always set, and IsActive is only ever set
        /// to true, never cleared.
        /// </summary>
        public IUtilityViewModel OpenUtility(string utilityId, bool makeActive)
        {
            IUtilityViewModel viewModel;
            if (!TryGetOpenUtilityViewModel(out viewModel, utilityId))
            {
                if (!availableUtilityViewModelsById.TryGetValue(utilityId, out viewModel))
                {
                    return null;
                }

                AddUtilityViewModel(viewModel);
            }

            viewModel.IsVisible = true;
            if (makeActive)
            {
                viewModel.IsActive = true;
            }

            return viewModel;
        }

        /// <summary>
        /// Descriptors take the form "prefix;id" and are split at the first ';' only. For example,
        /// "workspace-node;a;b" gives prefix "workspace-node" and id "a;b". A descriptor with no
        /// ';', or any other prefix, returns null. Expects a workspace to be open, because the node
        /// is looked up in WorkspaceViewModel.
        /// </summary>
        public IDocumentViewModel OpenDocument(string documentDescriptor, bool makeActive = true)
        {
            var descriptorComponents = documentDescriptor.Split(new[] {';'}, 2);
            if (descriptorComponents.Length < 2)
            {
                return null;
            }

            var descriptorPrefix = descriptorComponents[0];
            var documentId = descriptorComponents[1];

            if (descriptorPrefix == "workspace-node")
            {
                var workspaceNodeViewModel = WorkspaceViewModel.FindNodeViewModel(documentId) as IWorkspaceNodeViewModel;
                return OpenWorkspaceNodeDocument(workspaceNodeViewModel, makeActive);
            }

            return null;
        }

        /// <summary>
        /// Opens the explorer first and then the dashboard, so the dashboard ends up as the active
        /// document.
        /// </summary>
        private void OpenDefaultEnvironment()
        {
            OpenWorkspaceExplorer(true);
            OpenDashboard(true);
            InvokeOnUIThread(() => { });
        }

        /// <summary>
        /// OpenUtility checks for an open instance before calling this, so each utility is
        /// subscribed once.
        /// </summary>
        private void AddUtilityViewModel(IUtilityViewModel utilityViewModel)
        {
            this.LogDebug("Adding utility {0}", utilityViewModel.UtilityId);
            utilityViewModel.Closing += OnUtilityViewModelClosing;
            utilityViewModel.Closed += OnUtilityViewModelClosed;
            utilityViewModels.Add(utilityViewModel);
        }

        /// <summary>
        /// Adds no tasks to args, so utilities close without any prompt.
        /// </summary>
        private void OnUtilityViewModelClosing(object sender, AsyncEventArgs<bool> args)
        {
        }

        private void OnUtilityViewModelClosed(object sender, EventArgs e)
        {
            var viewModel = (IUtilityViewModel) sender;
            this.LogDebug("Closing utility {0}", viewModel.UtilityId);
        }

        private bool TryGetOpenUtilityViewModel(out IUtilityViewModel utilityViewModel, string utilityId)
        {
            return (utilityViewModel = utilityViewModels.FirstOrDefault(v => v.UtilityId == utilityId)) != null;
        }

        /// <summary>
        /// A null position appends; with three documents open, the new one goes to index 3. It is
        /// activated before the close handlers are attached.
        /// </summary>
        private void AddDocumentViewModel(IDocumentViewModel viewModel, int? position = null, bool makeActive = false)
        {
            if (position == null)
            {
                position = documentViewModels.Count;
            }

            documentViewModels.Insert(position.Value, viewModel);

            if (makeActive)
            {
                ActiveDocumentViewModel = viewModel;
            }

            viewModel.Closing += OnDocumentViewModelClosing;
            viewModel.Closed += OnDocumentViewModelClosed;
        }

        /// <summary>
        /// Detaches both handlers so a closed document no longer calls back into this class.
        /// </summary>
        private void RemoveDocumentViewModel(IDocumentViewModel viewModel)
        {
            documentViewModels.Remove(viewModel);
            viewModel.Closing -= OnDocumentViewModelClosing;
            viewModel.Closed -= OnDocumentViewModelClosed;
        }

        /// <summary>
        /// Prompts only for documents that implement IChangableViewModel and report HasChanges. The
        /// Yes/No task, where Yes means discard and keep closing, is handed back through args
        /// rather than awaited, so this handler stays synchronous.
        /// </summary>
        private void OnDocumentViewModelClosing(object sender, AsyncEventArgs<bool> args)
        {
            var changableViewModel = sender as IChangableViewModel;
            if (changableViewModel == null)
            {
                return;
            }

            if (!changableViewModel.HasChanges)
            {
                return;
            }

            // This cast holds because only document view models are subscribed to this handler.
            var documentViewModel = (IDocumentViewModel) changableViewModel;
            Task<bool> task = DialogServices.ShowYesNoMessageBox("Warning", $"There are unsaved changes in {documentViewModel.Caption}!\nDo you want to continue closing which will discard the changes?", MessageBoxImage.Warning);

            args.AddValue(task);
        }

        /// <summary>
        /// Closed documents are removed and disposed, except the dashboard, which OpenDashboard
        /// reinserts later.
        /// </summary>
        private void OnDocumentViewModelClosed(object sender, EventArgs e)
        {
            var viewModel = (IDocumentViewModel) sender;

            RemoveDocumentViewModel(viewModel);

            if (!(viewModel is DashboardViewModel))
            {
                viewModel.Dispose();
            }
        }

        /// <summary>
        /// Layout restore calls this for each saved pane. Content strings are "utility;&lt;id&gt;"
        /// or "document;&lt;descriptor&gt;". For example, "document;workspace-node;42" becomes
        /// OpenDocument("workspace-node;42"). A string without ';' throws on index 1; the catch
        /// logs it and returns null. An unknown prefix also returns null.
        /// </summary>
        private object OpenContent(string contentString, bool makeActive)
        {
            try
            {
                var contentComponents = contentString.Split(new[] {';'}, 2);
                var prefix = contentComponents[0];
                var value = contentComponents[1];
                switch (prefix)
                {
                    case "utility":
                        return OpenUtility(value, makeActive);

                    case "document":
                        return OpenDocument(value, makeActive);
                }
            }
            catch
            {
                this.LogError("Failed to load content {0}", contentString);
            }

            return null;
        }

        /// <summary>
        /// True when no workspace is open or the user agrees to close it; false stops the caller.
        /// </summary>
        private async Task<bool> CheckIfWorkspaceIsOpenAndShouldBeClosed()
        {
            if (WorkspaceViewModel == null)
            {
                return true;
            }

            return await DialogServices.ShowYesNoMessageBox("Workspace is Open", "There is an open workspace, do you wish to close it?", MessageBoxImage.Warning);
        }

        /// <summary>
        /// Builds Location[\Name]\Name.nww. With Location "D:\ws", Name "Demo" and folder creation
        /// on, the path is D:\ws\Demo\Demo.nww. Returns true when no file exists there or the user
        /// confirms the overwrite.
        /// </summary>
        private async Task<bool> ShouldOverwriteIfWorkspaceExist(CreateWorkspaceDialogViewModel dialog)
        {
            var path = dialog.Location;

            if (dialog.ShouldCreateFolder)
            {
                path = Path.Combine(path, dialog.Name);
            }

            path = Path.Combine(path, $"{dialog.Name}.nww");

            return !File.Exists(path) || await DialogServices.ShowYesNoMessageBox("Warning", "A workspace already exists at given location. Do you wish to overwrite it?", MessageBoxImage.Warning);
        }

        /// <summary>
        /// Declining the overwrite re-shows the same dialog with its entries kept, and cancelling
        /// the dialog ends the loop. A new workspace is given a default gadget manager project and
        /// then a default analyzer project.
        /// </summary>
        private async void CreateWorkspace()
        {
            using (var dialogViewModel = ViewModelFactory.CreateViewModel<CreateWorkspaceDialogViewModel>())
            {
                while (await DialogServices.ShowDialog(dialogViewModel))
                {
                    if (await ShouldOverwriteIfWorkspaceExist(dialogViewModel))
                    {
                        Workspace = await workspaceServices.CreateWorkspace(dialogViewModel.Location, dialogViewModel.Name, dialogViewModel.ShouldCreateFolder, dialogViewModel.ShouldCreateGitIgnoreFile);
                        CreateDefaultGadgetManager();
                        CreateDefaultAnalyzer();
                        UpdateCommands();
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Adds an "Analyzers" project in the workspace file's directory, under the workspace root.
        /// If no factory has type id "analyzer", it only logs a warning.
        /// </summary>
        private void CreateDefaultAnalyzer()
        {
            var projectViewModelFactory = projectViewModelFactories.FirstOrDefault(f => f.ProjectTypeId == "analyzer");

            if (projectViewModelFactory == null)
            {
                this.LogWarning("Unable to find factory for Analyzer");
                return;
            }

            CreateProject(projectViewModelFactory.ProjectTypeId, Workspace.FileInfo.Directory.FullName, "Analyzers", projectViewModelFactory, WorkspaceViewModel);
        }

        private void CreateDefaultGadgetManager()
        {
            var projectViewModelFactory = projectViewModelFactories.FirstOrDefault(f => f.ProjectTypeId == "gadget-manager");

            if (projectViewModelFactory == null)
            {
                this.LogWarning("Unable to find factory for Gadget Manager");
                return;
            }

            CreateProject(projectViewModelFactory.ProjectTypeId, Workspace.FileInfo.Directory.FullName, "Gadget Manager", projectViewModelFactory, WorkspaceViewModel);
        }

        /// <summary>
        /// Offers a factory when its project type is absent from the workspace, or when that type
        /// does not have to be unique. So a unique type that already exists is hidden from the
        /// dialog.
        /// </summary>
        private async void OnCreateProject()
        {
            var factories = projectViewModelFactories.Where(factory => !Workspace.HasProjectWithTypeId(factory.ProjectTypeId) || !Workspace.IsProjectWithTypeIdUnique(factory.ProjectTypeId)).ToList();

            using (var dialogViewModel = new CreateProjectDialogViewModel(factories))
            {
                // Defaults the new project's location to the workspace file's directory.
                dialogViewModel.Location = Workspace.FileInfo.Directory.FullName;

                while (await DialogServices.ShowDialog(dialogViewModel))
                {
                    // Yes returns to the dialog so the user can pick another name; No cancels
                    // creating the project.
                    if (Workspace.HasProjectWithName(dialogViewModel.Name))
                    {
                        if (await DialogServices.ShowYesNoMessageBox("Duplicate Project Names", $"There already is a project named \"{dialogViewModel.Name}\". Do you wish to pick another name? (No will cancel the creation of the project)", MessageBoxImage.Warning))
                        {
                            continue;
                        }

                        return;
                    }

                    CreateProject(dialogViewModel.SelectedProjectViewModelFactory.ProjectTypeId,
                        dialogViewModel.Location, dialogViewModel.Name,
                        dialogViewModel.SelectedProjectViewModelFactory,
                        SelectedWorkspaceFolderViewModel);

                    return;
                }
            }
        }

        /// <summary>
        /// The order is: create the project, notify the service that it is ready, add it to the
        /// parent folder's model, then build its view model and attach it to the tree. If the
        /// service returns null, nothing is added.
        /// </summary>
        private void CreateProject(string projectTypeId, string location, string name, IProjectViewModelFactory projectViewModelFactory, IWorkspaceFolderViewModel parentdWorkspaceFolderViewModel)
        {
            var project = projectServices.CreateProject(projectTypeId, location, name);

            if (project == null)
            {
                return;
            }

            projectServices.NotifyReady(project);

            Workspace.AddProject(project, parentdWorkspaceFolderViewModel.Model);

            var projectViewModel = projectViewModelFactory.CreateProjectViewModel(project, parentdWorkspaceFolderViewModel);

            parentdWorkspaceFolderViewModel.AddProjectViewModel(projectViewModel);
        }

        /// <summary>
        /// Rejects the file in this order: a project with the same id, one with the same name, then
        /// a unique type already present, each with a message. A project type with no matching
        /// factory is skipped silently. Accepted projects go into the selected folder.
        /// </summary>
        private async void OnAddExistingProject()
        {
            var filePath = await DialogServices.ShowOpenFileDialog("Aldatro Project|*.nwp", "add-existing-project");

            if (filePath == null)
            {
                return;
            }

            var project = projectServices.LoadProject(filePath);

            if (project == null)
            {
                return;
            }

            if (Workspace.HasProjectWithId(project.Id))
            {
                await DialogServices.ShowOkMessageBox("Project Already Exists", "The selected project is already included in this workspace", MessageBoxImage.Warning);
                return;
            }

            if (Workspace.HasProjectWithName(project.Name))
            {
                await DialogServices.ShowOkMessageBox("Duplicate Project Name", "The names of projects within a workspace must be unique", MessageBoxImage.Warning);
                return;
            }

            if (project.UniqueTypeId && Workspace.HasProjectWithTypeId(project.TypeId))
            {
                await DialogServices.ShowOkMessageBox("Unique Project Already Exists", "There can only be one unique project per workspace.", MessageBoxImage.Warning);
                return;
            }

            var factory = projectViewModelFactories.FirstOrDefault(f => string.Equals(f.ProjectTypeId, project.TypeId));
            if (factory == null)
            {
                return;
            }

            projectServices.NotifyReady(project);

            Workspace.AddProject(project, SelectedWorkspaceFolderViewModel.Model);

            var projectViewModel = factory.CreateProjectViewModel(project, SelectedWorkspaceFolderViewModel);

            SelectedWorkspaceFolderViewModel.AddProjectViewModel(projectViewModel);
        }

        private void OnCreateWorkspaceFolder()
        {
            var workspaceFolderViewModel = WorkspaceExplorerViewModel.SelectedWorkspaceNodeViewModel as IWorkspaceFolderViewModel;
            if (workspaceFolderViewModel == null)
            {
                return;
            }

            // The generator's predicate accepts only names that are not already subfolders of the
            // selected folder, so the new folder's name is unused there. The new node is then put
            // straight into rename mode.
            var workspaceFolder = new WorkspaceFolder(IndexedNameGenerator.GenerateName("Workspace Folder{0}", " {0}", 1, true, name => !workspaceFolderViewModel.Model.HasSubFolderWithName(name)))
            {
                Parent = workspaceFolderViewModel.Model
            };

            WorkspaceFolderViewModel.CreateWorkspaceFolderViewModelTree(SelectedWorkspaceFolderViewModel, workspaceFolder, new WorkspaceFolderViewModelCallbacks {OnAddExistingProject = OnAddExistingProject, OnCreateWorkspaceFolder = OnCreateWorkspaceFolder, OnCreateProject = OnCreateProject}).BeginRename();
        }

        /// <summary>
        /// Closes only documents that belong to the workspace tree, so the dashboard and other
        /// panes stay open. ToArray is needed because each Close removes entries through
        /// OnDocumentViewModelClosed. The explorer is cleared before the old view model is
        /// disposed.
        /// </summary>
        private void CloseWorkspace()
        {
            var workspaceViewModel = WorkspaceViewModel;
            if (workspaceViewModel == null)
            {
                return;
            }

            foreach (var documentViewModel in workspaceViewModel.FindDescendantsOfType<IDocumentViewModel>(true).ToArray())
            {
                documentViewModel.Close();
            }

            WorkspaceExplorerViewModel.WorkspaceViewModel = null;

            workspaceViewModel.Dispose();

            OnWorkspaceClosed();
        }

        /// <summary>
        /// Documents are de-duplicated by DocumentId. An already open document is activated even
        /// when makeActive is false.
        /// </summary>
        private IDocumentViewModel OpenWorkspaceNodeDocument(IWorkspaceNodeViewModel workspaceNodeViewModel, bool makeActive)
        {
            var documentViewModel = workspaceNodeViewModel?.GetDocumentViewModel(true);
            if (documentViewModel == null)
            {
                return null;
            }

            var existing = documentViewModels.FirstOrDefault(d => string.Equals(d.DocumentId, documentViewModel.DocumentId));
            if (existing != null)
            {
                ActiveDocumentViewModel = existing;
                return existing;
            }

            AddDocumentViewModel(documentViewModel, null, makeActive);

            return documentViewModel;
        }

        /// <summary>
        /// The stream must be rewound after SaveLayout, or the service would read from its end and
        /// get no data.
        /// </summary>
        private void SaveWorkspaceLayout()
        {
            if (Workspace == null)
            {
                return;
            }

            var stream = new MemoryStream();
            LayoutViewServices.SaveLayout(stream);
            stream.Position = 0;
            workspaceServices.SaveWorkspaceLayout(Workspace, stream);
        }

        /// <summary>
        /// Each saved pane is resolved through OpenContent. Any failure shows a warning without
        /// awaiting it, and the layout stays as it was.
        /// </summary>
        private void LoadWorkspaceLayout()
        {
            if (Workspace == null)
            {
                return;
            }

            try
            {
                var stream = workspaceServices.LoadWorkspaceLayout(Workspace);
                LayoutViewServices.LoadLayout(stream, OpenContent);
            }
            catch (Exception)
            {
                DialogServices.ShowOkMessageBox("Error", "Failed to load workspace layout", MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Also requires an open workspace; with none open, restoring the default layout does
        /// nothing.
        /// </summary>
        private void LoadDefaultWorkspaceLayout()
        {
            if (Workspace == null)
            {
                return;
            }

            try
            {
                var stream = workspaceServices.LoadDefaultWorkspaceLayout();
                LayoutViewServices.LoadLayout(stream, OpenContent);
            }
            catch (Exception)
            {
                DialogServices.ShowOkMessageBox("Error", "Failed to load workspace layout", MessageBoxImage.Warning);
            }
        }

        private async void OnCreateWorkspace()
        {
            if (!await CheckIfWorkspaceIsOpenAndShouldBeClosed())
            {
                return;
            }

            CloseWorkspace();
            CreateWorkspace();

            UpdateCommands();
        }

        /// <summary>
        /// The current workspace is closed before the file dialog opens, so cancelling the dialog
        /// leaves no workspace open.
        /// </summary>
        private async void OnOpenWorkspace()
        {
            if (!await CheckIfWorkspaceIsOpenAndShouldBeClosed())
            {
                return;
            }

            CloseWorkspace();

            var filePath = await DialogServices.ShowOpenFileDialog("Aldatro Workspace|*.nww", "workspace-directory");
            if (filePath == null)
            {
                return;
            }

            LoadWorkspace(filePath);
        }

        private void OnOpenDashboard()
        {
            OpenDashboard();
        }

        private void OnOpenWorkspaceExplorer()
        {
            OpenWorkspaceExplorer();
        }

        private void OnOpenZForceExplorer()
        {
            OpenZForceExplorer();
        }

        private void OnOpenNotificationManager()
        {
            OpenNotificationManager();
        }

        /// <summary>
        /// Loads the default docking layout, then closes every open document.
        /// </summary>
        private void OnLoadDefaultWorkspaceLayout()
        {
            LoadDefaultWorkspaceLayout();
            OnCloseAllDocuments();
        }

        private async void OnOpenAboutDialogCommand()
        {
            // The version and informational version are joined with no separator between them.
            await DialogServices.ShowOkMessageBox("About", $"Aldatro Workbench Version: {version}{informationalVersion}\n\nConfiguration: {this.configurationServices.Name}", MessageBoxImage.Information);
        }

        private bool CanSaveWorkspace()
        {
            return Workspace != null;
        }

        private bool CanCloseWorkspace()
        {
            return Workspace != null;
        }

        /// <summary>
        /// Raised by the dashboard's recent workspace list; follows the same confirm, close and
        /// load steps as opening from a file.
        /// </summary>
        private async void OnOpenRecentWorkspace(object sender, OpenRecentWorkspaceEventArgs e)
        {
            if (!await CheckIfWorkspaceIsOpenAndShouldBeClosed())
            {
                return;
            }

            CloseWorkspace();
            LoadWorkspace(e.RecentWorkspaceInfo.Path);
        }

        /// <summary>
        /// If a loaded workspace has no gadget manager project, one is added; an analyzer is not.
        /// After the layout is restored, every open document and utility is told to Update before
        /// the commands refresh.
        /// </summary>
        private async void LoadWorkspace(string filePath)
        {
            Workspace = await workspaceServices.LoadWorkspace(filePath);

            if (!Workspace.HasProjectWithTypeId("gadget-manager"))
            {
                CreateDefaultGadgetManager();
            }

            LoadWorkspaceLayout();

            foreach (var document in DocumentViewModels)
            {
                document.Update();
            }

            foreach (var utility in UtilityViewModels)
            {
                utility.Update();
            }

            OnWorkspaceReady();
        }

        private void OnWorkspaceReady()
        {
            UpdateCommands();
        }

        private void OnWorkspaceClosed()
        {
            UpdateCommands();
        }

        private void OnSaveWorkspace()
        {
            SaveAll();
        }

        /// <summary>
        /// Writes the workspace file, then the layout, then each project. Requires an open
        /// workspace.
        /// </summary>
        private void SaveAll()
        {
            workspaceServices.SaveWorkspace(Workspace);
            SaveWorkspaceLayout();

            foreach (var project in Workspace.Projects)
            {
                projectServices.SaveProject(project);
            }
        }

        private async void OnCloseWorkspace()
        {
            if (await CheckAndPromptForSave())
            {
                CloseWorkspace();
            }
        }

        /// <summary>
        /// Works on a copy, because each Close removes the document from documentViewModels.
        /// </summary>
        private void OnCloseAllDocuments()
        {
            foreach (var documentViewModel in documentViewModels.ToArray())
            {
                documentViewModel.Close();
            }
        }

        private bool CanCloseAllDocuments()
        {
            return documentViewModels.Any();
        }

        private void OnOpenWorkspaceNodeDocument(IWorkspaceNodeViewModel workspaceNodeViewModel)
        {
            OpenWorkspaceNodeDocument(workspaceNodeViewModel, true);
        }

        private async void OnExit()
        {
            if (await CheckAndPromptForSave())
            {
                // Set before the window is closed, so OnWindowClosing does not cancel this close.
                isClosing = true;
                CloseApplication();
                WindowServices?.Close();
            }
        }

        private void OnWindowReady(object sender, EventArgs eventArgs)
        {
            OpenDefaultEnvironment();
        }

        /// <summary>
        /// Cancel must be set before the first await, because the window reads it when this async
        /// handler returns. After confirmation, the application shuts down explicitly instead of
        /// letting the original close go ahead.
        /// </summary>
        private async void OnWindowClosing(object sender, CancelEventArgs e)
        {
            if (!isClosing)
            {
                e.Cancel = true;

                if (await CheckAndPromptForSave())
                {
                    CloseApplication();

                    System.Windows.Application.Current.Shutdown();
                }
            }
        }

        /// <summary>
        /// Finds changes by writing temporary copies of the workspace and each project and
        /// comparing them byte by byte with the files on disk. A file that does not exist yet
        /// counts as a change. Yes saves everything, No continues without saving, and Cancel (null)
        /// returns false. With no workspace open, it returns true.
        /// </summary>
        private async Task<bool> CheckAndPromptForSave()
        {
            if (Workspace != null)
            {
                var hasChanges = false;
                if (!File.Exists(Workspace.FileInfo.FullName))
                {
                    hasChanges = true;
                }
                else
                {
                    var fileInfo = workspaceServices.SaveWorkspaceTemporary(Workspace);
                    File.ReadAllText(fileInfo.FullName);
                    if (!Workspace.FileInfo.BytewiseCompare(fileInfo))
                    {
                        hasChanges = true;
                    }
                }

                foreach (var project in Workspace.Projects)
                {
                    // A missing project file already decides the answer, so the loop stops
                    // checking there.
                    if (!File.Exists(project.FileInfo.FullName))
                    {
                        hasChanges = true;
                        break;
                    }
                    var fileInfo = projectServices.SaveProjectTemporary(project);
                    if (!project.FileInfo.BytewiseCompare(fileInfo))
                    {
                        hasChanges = true;
                    }
                }

                if (!hasChanges)
                {
                    return true;
                }

                bool? save = await DialogServices.ShowYesNoCancelMessageBox("Warning", "Do you want to save the workspace?", MessageBoxImage.Warning);
                if (!save.HasValue)
                {
                    return false;
                }

                if (save.Value)
                {
                    SaveAll();
                }
            }

            return true;
        }

        /// <summary>
        /// Detaches the window handlers first, then saves the layout while the panes still exist,
        /// disposes the open documents and closes the workspace.
        /// </summary>
        private void CloseApplication()
        {
            WindowServices.Ready -= OnWindowReady;
            WindowServices.Closing -= OnWindowClosing;

            SaveWorkspaceLayout();

            foreach (var viewModel in documentViewModels)
            {
                viewModel.Dispose();
            }

            CloseWorkspace();
        }

        /// <summary>
        /// If the window is already ready, the default panes open now; otherwise OnWindowReady
        /// opens them later. Index 0 of the command line is the executable, so index 1 is the first
        /// argument. An existing .nww path there takes priority over auto-opening the most recent
        /// workspace.
        /// </summary>
        protected override void OnViewServicesAvailable()
        {
            if (WindowServices.IsReady)
            {
                OpenDefaultEnvironment();
            }

            WindowServices.Ready += OnWindowReady;
            WindowServices.Closing += OnWindowClosing;

            IsUILoaded = true;

            var commandLineArguments = Environment.GetCommandLineArgs();

            if (commandLineArguments.Length > 1 && commandLineArguments[1].EndsWith(".nww") && File.Exists(commandLineArguments[1]))
            {
                LoadWorkspace(commandLineArguments[1]);
                return;
            }

            if (WorkbenchSettings.AutoOpenLatestWorkspace)
            {
                var info = workspaceServices.GetRecentWorkspaceInfos().FirstOrDefault();
                if (info != null)
                {
                    LoadWorkspace(info.Path);
                }
            }
        }

        /// <summary>
        /// Looks the node up in the current tree and returns if it is not found. On the UI thread,
        /// it requests selection only when a document for the node was opened.
        /// </summary>
        void IWorkbenchServices.SelectWorkspaceNode(string nodeId)
        {
            if (!(WorkspaceViewModel.FindNodeViewModel(nodeId) is IWorkspaceNodeViewModel nodeViewModel))
            {
                return;
            }

            InvokeOnUIThread(() =>
            {
                var documentViewModel = OpenWorkspaceNodeDocument(nodeViewModel, true);
                if (documentViewModel == null)
                {
                    return;
                }

                nodeViewModel?.RequestSelection();
            });
        }
    }
}
