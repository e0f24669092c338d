using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Reflection;

using Aldatro.Common.Configuration;
using Aldatro.Common.Ioc;
using Aldatro.Workbench.Framework.Model;
using Aldatro.Workbench.Framework.Model.Services;
using Aldatro.Workbench.Framework.PresentationModel;
using Aldatro.Workbench.Framework.PresentationModel.ViewModels;

namespace Aldatro.Workbench.Tests
{
	/// <summary>
	/// Composes the program's MEF parts from the main assembly's loadable types, as the program's container joins them.
	/// </summary>
	public sealed class Parts : IDisposable
	{
		/// <param name="moreTypes">Test-side parts composed along with the program's.</param>
		public Parts(string configurationJson = null, params Type[] moreTypes)
		{
			// DisableSilentRejection makes a part with unsatisfied imports fail composition
			// instead of quietly dropping out.
			Container = new CompositionContainer(new TypeCatalog(LoadableTypes().Concat(moreTypes)), CompositionOptions.DisableSilentRejection);
			// As the program's Container does: it registers itself as the IContainer that factories resolve parts from.
			Container.ComposeExportedValue<IContainer>(new PartsContainer(Container));
			// The configuration is loaded synchronously, so it is in place before any test asks
			// for a part.
			if (configurationJson != null)
				Get<IConfigurationServices>().LoadAsync(configurationJson).Wait();
		}

		public CompositionContainer Container { get; }

		public T Get<T>()
		{
			// GetExportedValue throws when there is no export of T or more than one.
			return Container.GetExportedValue<T>();
		}

		/// <summary>Creates a project of the given type at the location, ready, and adds it to the workspace in <paramref name="parent"/> (the workspace or one of its folders).</summary>
		public IProject AddProject(IWorkspace workspace, IWorkspaceFolder parent, string projectTypeId, string location, string name)
		{
			var projects = Get<IProjectServices>();
			var project = projects.CreateProject(projectTypeId, location, name);
			// The project is marked ready before it joins the workspace.
			projects.NotifyReady(project);
			workspace.AddProject(project, parent);
			return project;
		}

		/// <summary>The workspace's tree of view models, as the program's workspace explorer builds it.</summary>
		public WorkspaceViewModel OpenWorkspace(IWorkspace workspace)
		{
			return new WorkspaceViewModel(workspace, Container.GetExportedValues<IProjectViewModelFactory>(), new WorkspaceViewModelCallbacks(), Get<IConfigurationServices>());
		}

		public void Dispose()
		{
			Container.Dispose();
		}

		private static Type[] LoadableTypes()
		{
			var assembly = typeof(ConfigurationServices).Assembly;
			try
			{
				return assembly.GetTypes();
			}
			catch (ReflectionTypeLoadException e)
			{
				// Types that failed to load appear as null entries and are skipped, so the rest
				// can still be composed.
				return e.Types.Where(t => t != null).ToArray();
			}
		}

		private sealed class PartsContainer : IContainer
		{
			private readonly CompositionContainer container;

			public PartsContainer(CompositionContainer container)
			{
				this.container = container;
			}

			public void Register<TValue>(TValue value)
			{
				// The value becomes an export that later Get and Resolve calls see.
				container.ComposeExportedValue(value);
			}

			public TValue Resolve<TValue>()
			{
				// This returns default when nothing exports TValue, unlike Parts.Get.
				return container.GetExportedValueOrDefault<TValue>();
			}

			public IEnumerable<TValue> ResolveAll<TValue>()
			{
				return container.GetExportedValues<TValue>();
			}
		}
	}
}
