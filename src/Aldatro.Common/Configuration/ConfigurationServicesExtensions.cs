using System.Linq;

namespace Aldatro.Common.Configuration
{
	public static class ConfigurationServicesExtensions
	{
		/// <summary>
		/// Gives the loaded module of the given type.
		/// </summary>
		public static TModule GetModule<TModule>(this IConfigurationServices self) where TModule : IConfigurationModule
		{
			// Single throws unless exactly one loaded module is of this type.
			return (TModule)self.GetModuleById(self.Modules.OfType<TModule>().Single().Id);
		}
	}
}
