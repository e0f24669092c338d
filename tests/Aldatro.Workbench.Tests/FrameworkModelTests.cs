/*
 * Tests for the framework's model services, resolved from the base class's parts and run in its
 * temporary folder. They create, save and reload workspaces and projects and compare what comes
 * back. They also check the recent workspace list and its cap, layout storage, notification
 * publishing and nested scheduling jobs. Most service calls return tasks that are blocked on with
 * Result or Wait, so each step finishes before the next one starts.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;

using Aldatro.Workbench.Framework.Model;
using Aldatro.Workbench.Framework.Model.Notifications;
using Aldatro.Workbench.Framework.Model.Services;

using Xunit;

namespace Aldatro.Workbench.Tests
{
	public class FrameworkModelTests : NoteWorkspaceTestBase
	{
		[Fact]
		public void WorkspaceIsSavedAndLoadedBackWithItsFoldersAndProjects()
		{
			var workspaces = parts.Get<IWorkspaceServices>();
			var workspace = workspaces.CreateWorkspace(folder, "Bench", true, true).Result;
			// The project file goes in the workspace's own directory, inside a Tools folder whose
			// Parent is set to the workspace.
			var project = parts.AddProject(workspace, new WorkspaceFolder("Tools") { Parent = workspace }, NoteProject.ProjectTypeId, workspace.FileInfo.DirectoryName, "Notes");
			workspaces.SaveWorkspace(workspace);

			var loaded = workspaces.LoadWorkspace(workspace.FileInfo.FullName).Result;

			Assert.Equal("Bench", loaded.Name);
			Assert.Equal("Tools", loaded.SubFolders.Single().Name);
			var loadedProject = loaded.Projects.Single();
			Assert.Equal(project.Id, loadedProject.Id);
			Assert.Equal("Notes", loadedProject.Name);
			// Loading must link the project to the loaded folder instance itself, not to a copy.
			Assert.Same(loaded.SubFolders.Single(), loadedProject.WorkspaceFolder);
		}

		[Fact]
		public void RecentWorkspacesListTheCreatedOnesUntilRemoved()
		{
			var workspaces = parts.Get<IWorkspaceServices>();
			workspaces.CreateWorkspace(folder, "First", true, false).Wait();
			workspaces.CreateWorkspace(folder, "Second", true, false).Wait();

			var recent = workspaces.GetRecentWorkspaceInfos().ToArray();
			// The list is newest first, so Second comes before First.
			Assert.Equal(new[] { "Second", "First" }, recent.Select(r => r.Name));

			workspaces.RemoveRecentWorkspace(recent[0]);
			Assert.Equal("First", workspaces.GetRecentWorkspaceInfos().Single().Name);

			// Eleven more workspaces plus First make twelve, and the list must stop at 10.
			for (var i = 0; i < 11; i++)
				workspaces.CreateWorkspace(folder, "More" + i, true, false).Wait();
			Assert.Equal(10, workspaces.GetRecentWorkspaceInfos().Count());
		}

		[Fact]
		public void WorkspaceLayoutIsTheDefaultOneUntilSaved()
		{
			var workspaces = parts.Get<IWorkspaceServices>();
			var workspace = workspaces.CreateWorkspace(folder, "Bench", false, false).Result;
			// A workspace made with the third argument false has no layout of its own until one is
			// saved.
			Assert.Null(workspaces.LoadWorkspaceLayout(workspace));

			var layout = XDocument.Load(workspaces.LoadDefaultWorkspaceLayout());
			Assert.Equal("LayoutRoot", layout.Root.Name.LocalName);

			workspaces.SaveWorkspaceLayout(workspace, new MemoryStream(new byte[] { 1, 2, 3 }));
			// The saved stream must come back unchanged, byte for byte.
			Assert.Equal(new byte[] { 1, 2, 3 }, ((MemoryStream)workspaces.LoadWorkspaceLayout(workspace)).ToArray());
		}

		[Fact]
		public void ProjectItemIsSavedAndLoadedBackWithItsContent()
		{
			var projects = parts.Get<IProjectServices>();
			var project = projects.CreateProject(NoteProject.ProjectTypeId, folder, "Notes");
			var note = (NoteItem)parts.Get<IProjectItemServices>().CreateProjectItem(NoteItem.TypeIdentifier, "Note", project, project);
			note.Text = "remember";
			projects.SaveProject(project);

			var loaded = projects.LoadProject(project.FileInfo.FullName);

			var loadedNote = Assert.IsType<NoteItem>(loaded.Items.Single());
			Assert.Equal("Note", loadedNote.Name);
			Assert.Equal("remember", loadedNote.Text);
			Assert.Same(loaded, loadedNote.Parent);

			// a project whose file can't be written is not created
			Directory.CreateDirectory(Path.Combine(folder, "Blocked", "Blocked.nwp"));
			Assert.Null(projects.CreateProject(NoteProject.ProjectTypeId, folder, "Blocked"));
		}

		[Fact]
		public void RemovedProjectItemIsGoneAfterSaving()
		{
			var projects = parts.Get<IProjectServices>();
			var project = projects.CreateProject(NoteProject.ProjectTypeId, folder, "Notes");
			var note = parts.Get<IProjectItemServices>().CreateProjectItem(NoteItem.TypeIdentifier, "Note", project, project);
			var removed = false;
			// Removed must fire when the item is removed, before the project is saved.
			note.Removed += (s, e) => removed = true;

			project.RemoveItem(note.Id);
			projects.SaveProject(project);

			Assert.True(removed);
			Assert.Empty(projects.LoadProject(project.FileInfo.FullName).Items);
		}

		[Fact]
		public void PublishedNotificationReachesSubscriber()
		{
			var notifications = parts.Get<INotificationServices>();
			INotification received = null;
			notifications.NotificationPublished += (s, e) => received = e.Notification;

			var notification = notifications.CreateBasicNotification(NotificationCategory.Warning, "Title", "Text");
			notifications.PublishNotification(notification);

			// The subscriber receives the same instance that was published, and the instance is
			// marked as published.
			Assert.Same(notification, received);
			Assert.True(received.IsPublished);
			Assert.Equal("Title", received.Title);
			Assert.Same(notification, notifications.GetNotifications().Single());
		}

		[Fact]
		public async Task JobThatRunsAJobOfItsOwnAfterAnEarlierJobAwaitedIsDone()
		{
			// the recorder channels subscribe their sources through such jobs
			var scheduling = parts.Get<IWorkspaceSchedulingServices>();
			// A job is queued and awaited first, so the next job runs after an earlier job has
			// completed.
			await scheduling.EnqueueJob(() => Task.Delay(10));

			var ran = false;
			// The outer job calls RunJob from inside a job. WaitAsync fails the test after 5
			// seconds instead of letting a stuck queue hang it.
			await scheduling.EnqueueJob(() => scheduling.RunJob(() => ran = true)).WaitAsync(TimeSpan.FromSeconds(5));

			Assert.True(ran);
		}

		[Fact]
		public void BrokenWorkspaceFileLoadsNoWorkspace()
		{
			var path = Path.Combine(folder, "broken.nww");
			// The file content is not valid JSON, so loading must give null and not throw.
			File.WriteAllText(path, "{ not json");

			Assert.Null(parts.Get<IWorkspaceServices>().LoadWorkspace(path).Result);
		}
	}
}
