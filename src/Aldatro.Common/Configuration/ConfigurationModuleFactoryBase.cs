/*
 * Generic factory that builds a TModule, stamps it with ModuleId and resets it to defaults before
 * handing it out.
 */
using Aldatro.Common.Extensions;

namespace Aldatro.Common.Configuration
{
    public abstract class ConfigurationModuleFactoryBase<TModule> : IConfigurationModuleFactory where TModule : ConfigurationModuleBase, new()
    {
        public abstract string ModuleId { get; }

        public IConfigurationModule CreateModule()
        {
            var module = new TModule()
            {
                Id = ModuleId
            };

            module.Reset();

            return module;
        }
    }
}
