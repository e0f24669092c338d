using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Reflection;

using Aldatro.Common.Configuration;
using Aldatro.Common.Ioc;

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
			Container = new CompositionContainer(new TypeCatalog(LoadableTypes().Concat(moreTypes)), CompositionOptions.DisableSilentRejection);
			// As the program's Container does: it registers itself as the IContainer that factories resolve parts from.
			Container.ComposeExportedValue<IContainer>(new PartsContainer(Container));
			if (configurationJson != null)
				Get<IConfigurationServices>().LoadAsync(configurationJson).Wait();
		}

		public CompositionContainer Container { get; }

		public T Get<T>()
		{
			return Container.GetExportedValue<T>();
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
				container.ComposeExportedValue(value);
			}

			public TValue Resolve<TValue>()
			{
				return container.GetExportedValueOrDefault<TValue>();
			}

			public IEnumerable<TValue> ResolveAll<TValue>()
			{
				return container.GetExportedValues<TValue>();
			}
		}
	}
}
