/*
 * Contract for the configuration service: it exposes its modules and the loaded name, version and
 * description, loads or resets them asynchronously, and reports each updated module through an
 * event.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Aldatro.Common.Configuration
{
    public interface IConfigurationServices
    {
        IEnumerable<IConfigurationModule> Modules { get; }

        string Name { get; }
        string Version { get; }
        string Description { get; }

        event EventHandler<ConfigurationModuleUpdatedEventArgs> ModuleUpdated;

        Task ResetAsync();
        Task LoadAsync(string jsonText);
        IConfigurationModule GetModuleById(string moduleId);
    }

}
