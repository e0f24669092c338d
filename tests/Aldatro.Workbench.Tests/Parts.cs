using System;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Reflection;

using Aldatro.Common.Configuration;

namespace Aldatro.Workbench.Tests
{
	/// <summary>
	/// Composes the program's MEF parts from the main assembly's loadable types, as the program's container joins them.
	/// </summary>
	public sealed class Parts : IDisposable
	{
		public Parts(string configurationJson = null)
		{
			Container = new CompositionContainer(new TypeCatalog(LoadableTypes()), CompositionOptions.DisableSilentRejection);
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
	}
}
