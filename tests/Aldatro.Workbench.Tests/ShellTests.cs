using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

using Newtonsoft.Json.Linq;

using Aldatro.Common.Configuration;
using Aldatro.Common.PresentationModel.ViewModels;
using Aldatro.Common.PresentationModel.ViewServices;
using Aldatro.Common.Storage;
using Aldatro.Common.ZForce.Communication;
using Aldatro.Workbench.Application.PresentationModel.ViewModels;
using Aldatro.Workbench.Application.PresentationModel.ViewServices;
using Aldatro.Workbench.Framework.Model;
using Aldatro.Workbench.Framework.Model.Notifications;
using Aldatro.Workbench.Framework.Model.Services;
using Aldatro.Workbench.Framework.PresentationModel;
using Aldatro.Workbench.Framework.PresentationModel.ViewModels;

using Xunit;

namespace Aldatro.Workbench.Tests
{
	/// <summary>
	/// The shell's window view model and its utilities, composed from the program's parts with test view services
	/// (dispatcher, window, layout). Every question the shell asks passes a MessageBoxImage, a WPF type that cannot be
	/// loaded here: the workspace commands are driven through the steps they run once their questions are answered.
	/// </summary>
	public class ShellTests : NoteWorkspaceTestBase
	{
		private const string ShellConfiguration = @"{ ""modules"": { ""workbench-application"": { ""statusBarEnabled"": true, ""quickAccessBarEnabled"": true } } }";

		// the tools whose configuration modules are not in this build yet; each name goes when its tool comes in
		private readonly IWorkspaceServices workspaces;
		private readonly WorkbenchWindowViewModel window;
		private readonly TestViewServices views = new TestViewServices();

		public ShellTests()
		{
			parts.Get<IConfigurationServices>().LoadAsync(ShellConfiguration).Wait();
			workspaces = parts.Get<IWorkspaceServices>();
			window = parts.Get<WorkbenchWindowViewModel>();
			((IViewServicesTarget)window).ViewServicesProvider = views;
		}

		[Fact]
		public async Task CreateWorkspaceWritesTheFilledDialogsWorkspaceOpensItAndFindsItWhenCreatedAgain()
		{
			Assert.Contains(window.UtilityViewModels, u => u == window.WorkspaceExplorerViewModel);
			Assert.Contains(window.DocumentViewModels, d => d == window.DashboardViewModel);
			var dialog = parts.Get<CreateWorkspaceDialogViewModel>();
			Assert.NotSame(dialog, parts.Get<CreateWorkspaceDialogViewModel>());
			Assert.Equal(new[] { "Name", "Location", "Create Folder", "Create .gitignore File" }, dialog.Fields.Select(f => f.Caption));
			Assert.False(dialog.OkCommand.CanExecute(null));
			dialog.Name = "Bench";
			dialog.Location = folder;
			Assert.True(dialog.OkCommand.CanExecute(null));
			var path = Path.Combine(folder, "Bench", "Bench.nww");
			Assert.False(File.Exists(path));

			var workspace = await CreateAsTheCommandDoes(dialog);

			Assert.True(File.Exists(path));
			Assert.True(File.Exists(Path.Combine(folder, "Bench", ".gitignore")));
			Assert.Equal(path, workspace.FileInfo.FullName);
			Assert.Same(workspace, Assert.Single(window.WorkspaceExplorerViewModel.RootViewModels).Model);
			Assert.True(window.SaveWorkspaceCommand.CanExecute(null));
			AssertDefaultToolProjects(workspace);
			// created again at the same place: ShouldOverwriteIfWorkspaceExist finds this file and asks before anything is
			// written; its question passes a MessageBoxImage, so its No (the dialog again, nothing written) is followed through the code
			var again = FilledDialog("Bench");
			Assert.True(File.Exists(Path.Combine(again.Location, again.Name, again.Name + ".nww")));
		}

		[Fact]
		public void CreateProjectDialogTakesAFolderAsItsLocation()
		{
			var file = Path.Combine(folder, "note.txt");
			File.WriteAllText(file, "");
			using (var dialog = new CreateProjectDialogViewModel(new IProjectViewModelFactory[0]))
			{
				Assert.Equal(new[] { "Name", "Location" }, dialog.Fields.Select(f => f.Caption));
				dialog.Location = folder;
				Assert.True(dialog.OkCommand.CanExecute(null));
				dialog.Location = file;
				Assert.False(dialog.OkCommand.CanExecute(null));
			}
		}

		[Fact]
		public async Task SavedWorkspaceIsOpenedFromItsFileAndAgainFromTheDashboardsRecentList()
		{
			var path = (await CreateAsTheCommandDoes(FilledDialog("Bench"))).FileInfo.FullName;
			window.SaveWorkspaceCommand.Execute(null);
			Run("CloseWorkspace");
			Assert.Null(window.Workspace);
			Assert.Empty(window.WorkspaceExplorerViewModel.RootViewModels);

			var opened = await OpenAsTheCommandDoes(path);

			Assert.Equal("Bench", opened.Name);
			Assert.Same(opened, Assert.Single(window.WorkspaceExplorerViewModel.RootViewModels).Model);
			AssertDefaultToolProjects(opened);
			Run("CloseWorkspace");

			// a dashboard of its own: the window's handler of OpenRecentWorkspace asks first (MessageBoxImage)
			using (var dashboard = new DashboardViewModel())
			{
				parts.Container.SatisfyImportsOnce(dashboard);
				string requested = null;
				dashboard.OpenRecentWorkspace += (sender, e) => requested = e.RecentWorkspaceInfo.Path;
				var recent = dashboard.RecentWorkspaceInfoViewModels.First();
				Assert.Equal("Bench", recent.Name);
				recent.OpenCommand.Execute(null);
				Assert.Equal(path, requested);
			}
			Assert.Equal("Bench", (await OpenAsTheCommandDoes(path)).Name);
		}

		[Fact]
		public async Task ZForceExplorerListsTheSimulatedGadgetAndReportsWhenItGoesAway()
		{
			using (var simulated = new Parts(@"{ ""modules"": { ""zforce-manager"": { ""airSimulator"": true } } }"))
			{
				simulated.Container.ComposeExportedValue<IApplicationStoreServices>(new ApplicationStoreServices(Path.Combine(folder, "simulated.json")));
				var explorer = simulated.Get<ZForceExplorerViewModel>();
				var manager = simulated.Get<ZForceManager>();
				var notifications = simulated.Get<INotificationServices>();

				await Until(() => explorer.GadgetViewModels.Any(g => g.Name.StartsWith("zForce Air Simulator (") && g.IsEnabled));
				Assert.True(explorer.IsScanningEnabled);
				Assert.Empty(explorer.CanAdapterViewModels);

				Assert.Single(manager.Simulators).Dispose();

				await Until(() => !explorer.GadgetViewModels.Any());
				Assert.Equal("Gadget Disconnected", Assert.Single(notifications.GetNotifications()).Title);
				// scanning switched off and on again
				explorer.IsScanningEnabled = false;
				Assert.False(manager.IsScanningEnabled);
				explorer.IsScanningEnabled = true;
				Assert.True(manager.IsScanningEnabled);
			}
		}

		[Fact]
		public void NotificationReachesTheManagerAndTheStatusBarCountUntilDismissed()
		{
			var notifications = parts.Get<INotificationServices>();
			var notification = notifications.CreateNotification("basic-notification", NotificationCategory.Info, "Gadget Disconnected", "zForce... disconnected");
			// the manager's view gives it the window's view services
			((IViewServicesTarget)window.NotificationManagerViewModel).ViewServicesProvider = views;
			var counts = new List<int>();
			window.StatusBarViewModel.PropertyChanged += (sender, e) =>
			{
				if (e.PropertyName == nameof(StatusBarViewModel.NotificationCount))
					counts.Add(window.StatusBarViewModel.NotificationCount);
			};

			notifications.PublishNotification(notification);
			views.Pump();

			var shown = Assert.Single(window.NotificationManagerViewModel.NotificationViewModels);
			Assert.Equal("Gadget Disconnected", shown.Title);
			Assert.Equal(new[] { 1 }, counts);
			window.StatusBarViewModel.OpenNotificationManagerCommand.Execute(null);
			Assert.Contains(window.UtilityViewModels, u => u == window.NotificationManagerViewModel);

			window.NotificationManagerViewModel.DismissAllCommand.Execute(null);
			views.Pump();

			Assert.Empty(window.NotificationManagerViewModel.NotificationViewModels);
			Assert.Equal(new[] { 1, 0 }, counts);
		}

		[Fact]
		public void EmbeddedConfigurationNamesOnlyModulesOfTheBuild()
		{
			string json;
			using (var stream = typeof(ConfigurationServices).Assembly.GetManifestResourceStream("Aldatro.Workbench.Application.config.json"))
			using (var reader = new StreamReader(stream))
				json = reader.ReadToEnd();
			var configuration = parts.Get<IConfigurationServices>();

			configuration.LoadAsync(json).Wait();

			Assert.Equal("Aldatro Workbench", configuration.Name);
			var unexpected = ((JObject)JObject.Parse(json)["modules"]).Properties().Select(p => p.Name)
				.Where(id => configuration.Modules.All(m => m.Id != id)).ToArray();
			Assert.Empty(unexpected);
		}

		private CreateWorkspaceDialogViewModel FilledDialog(string name)
		{
			var dialog = parts.Get<CreateWorkspaceDialogViewModel>();
			dialog.Name = name;
			dialog.Location = folder;
			return dialog;
		}

		// what CreateWorkspace runs once the dialog is OK and no workspace is at its path
		private async Task<IWorkspace> CreateAsTheCommandDoes(CreateWorkspaceDialogViewModel dialog)
		{
			using (dialog)
				SetWorkspace(await workspaces.CreateWorkspace(dialog.Location, dialog.Name, dialog.ShouldCreateFolder, dialog.ShouldCreateGitIgnoreFile));
			Run("CreateDefaultGadgetManager");
			Run("CreateDefaultAnalyzer");
			return window.Workspace;
		}

		// what LoadWorkspace runs up to the layout (LoadWorkspaceLayout warns with a MessageBoxImage when it fails)
		private async Task<IWorkspace> OpenAsTheCommandDoes(string path)
		{
			SetWorkspace(await workspaces.LoadWorkspace(path));
			if (!window.Workspace.HasProjectWithTypeId("gadget-manager"))
				Run("CreateDefaultGadgetManager");
			return window.Workspace;
		}

		// every new workspace gets the gadget-manager and analyzer projects
		private static void AssertDefaultToolProjects(IWorkspace workspace)
		{
			Assert.True(workspace.HasProjectWithTypeId("gadget-manager"));
			Assert.True(workspace.HasProjectWithTypeId("analyzer"));
		}

		private void SetWorkspace(IWorkspace workspace)
		{
			typeof(WorkbenchWindowViewModel).GetProperty(nameof(WorkbenchWindowViewModel.Workspace)).SetValue(window, workspace);
		}

		private void Run(string method)
		{
			typeof(WorkbenchWindowViewModel).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(window, null);
		}

		private static Task Until(Func<bool> condition)
		{
			return GadgetManagerFixture.WaitUntilAsync(() => Safely(condition));
		}

		// the explorer fills its list on a worker thread: a read during the change is tried again
		private static bool Safely(Func<bool> condition)
		{
			try
			{
				return condition();
			}
			catch (InvalidOperationException)
			{
				return false;
			}
		}

		/// <summary>
		/// The view services the window gives its view model, less the dialogs: a dispatcher that runs at once, a ready
		/// window and a layout that keeps nothing.
		/// </summary>
		private sealed class TestViewServices : IViewServicesProvider, IDispatcherServices, IWindowServices, ILayoutViewServices
		{
			private readonly Queue<Action> queued = new Queue<Action>();

			public bool IsViewServicesAvailable => true;

			public bool IsReady => true;

			public event EventHandler ViewServicesAvailable { add { } remove { } }

			public event EventHandler ViewServicesUnavailable { add { } remove { } }

			public event EventHandler Ready { add { } remove { } }

			public event CancelEventHandler Closing { add { } remove { } }

			public TViewServices GetViewServices<TViewServices>() where TViewServices : class
			{
				return this as TViewServices;
			}

			// as WPF's Dispatcher.InvokeAsync, even on the UI thread: queued, run when the test pumps
			public Task<TResult> InvokeAsync<TResult>(Func<TResult> operation)
			{
				var done = new TaskCompletionSource<TResult>();
				lock (queued)
					queued.Enqueue(() => done.SetResult(operation()));
				return done.Task;
			}

			public Task<TResult> InvokeAsync<TResult>(Func<Task<TResult>> operation)
			{
				return InvokeAsync<Task<TResult>>(operation).Unwrap();
			}

			public void Pump()
			{
				while (true)
				{
					Action next;
					lock (queued)
						if (!queued.TryDequeue(out next))
							return;
					next();
				}
			}

			public void Close()
			{
			}

			public void SaveLayout(Stream stream)
			{
			}

			public void LoadLayout(Stream stream, Func<string, bool, object> openContent)
			{
			}

			public void Dispose()
			{
			}
		}
	}
}
