/*
 * Event data naming the Id of the configuration module whose content was just loaded.
 */
using System;

namespace Aldatro.Common.Configuration
{
    public class ConfigurationModuleUpdatedEventArgs : EventArgs
    {
        public ConfigurationModuleUpdatedEventArgs(string moduleId)
        {
            ModuleId = moduleId;
        }

        public string ModuleId { get; }
    }
}
