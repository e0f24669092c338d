using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;

using Aldatro.Common.Storage;
using Aldatro.Workbench.Framework.Model;
using Aldatro.Workbench.Framework.Model.Services;

namespace Aldatro.Workbench.Tests
{
	/// <summary>
	/// Composes the program's parts, the note project types and the given test parts on a temporary folder, deleted afterwards.
	/// </summary>
	public abstract class NoteWorkspaceTestBase : IDisposable
	{
		/// <summary>
		/// Each test instance gets its own folder, so tests running in parallel never share files.
		/// </summary>
		protected readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
		protected readonly Parts parts;

		protected NoteWorkspaceTestBase(params Type[] moreTypes)
		{
			Directory.CreateDirectory(folder);
			// The note types live in the test assembly, which Parts does not scan, so they are
			// passed in explicitly.
			parts = new Parts(null, new[] { typeof(NoteProject), typeof(NoteProject.Factory), typeof(NoteItem), typeof(NoteItem.Factory) }.Concat(moreTypes).ToArray());
			// The application store is kept inside the temporary folder, so it is removed together
			// with that folder.
			parts.Container.ComposeExportedValue<IApplicationStoreServices>(new ApplicationStoreServices(Path.Combine(folder, "store.json")));
		}

		public void Dispose()
		{
			parts.Dispose();
			// The container is disposed before the folder and all its contents are deleted.
			Directory.Delete(folder, true);
		}
	}

	/// <summary>
	/// The simplest project type whose item keeps content in its contract.
	/// </summary>
	[Export, PartCreationPolicy(CreationPolicy.NonShared)]
	public class NoteProject : ProjectBase<NoteProject.ContractContent, NoteProject.UserStateContractContent>
	{
		/// <summary>
		/// The factory registers this id, and projects of this type are created by it.
		/// </summary>
		public const string ProjectTypeId = "test-notes";

		public class ContractContent
		{
		}

		public class UserStateContractContent
		{
		}

		[Export(typeof(IProjectFactory))]
		public class Factory : ProjectFactoryBase<NoteProject>
		{
			public Factory() : base(NoteProject.ProjectTypeId, "1.0")
			{
			}
		}
	}

	/// <summary>
	/// A project item whose text is kept in its project's contract.
	/// </summary>
	[Export, PartCreationPolicy(CreationPolicy.NonShared)]
	public class NoteItem : ProjectItemBase<IProjectItem, NoteItem.Content, NoteItem.UserState>
	{
		public const string TypeIdentifier = "test-note";

		public string Text { get; set; }

		protected override Content GetTypedMetadataContractContent()
		{
			// Text is written to the contract and read back on load; a null Text stays null.
			return new Content { Text = Text };
		}

		protected override void InitializeFromTypedContractContent(Content content)
		{
			Text = content.Text;
		}

		public class Content
		{
			public string Text { get; set; }
		}

		public class UserState
		{
		}

		[Export(typeof(IProjectItemFactory))]
		public class Factory : ProjectItemFactoryBase<NoteItem>
		{
			public Factory() : base(TypeIdentifier, "1.0")
			{
			}
		}
	}
}
