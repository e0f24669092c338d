/*
 * Keeps one configuration module per MEF-imported factory, keyed by module Id, and fills the
 * modules from sections of a JSON text. Modules are built once imports are satisfied and rebuilt
 * by ResetAsync. LoadAsync applies each section of the modules object and raises ModuleUpdated for
 * it. Every access to the dictionary holds its lock, and both async methods run on the thread
 * pool.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;

using Newtonsoft.Json.Linq;

using Aldatro.Common.IO.Json;
using Aldatro.Common.Logging;

namespace Aldatro.Common.Configuration
{
    [Export(typeof(IConfigurationServices))]
    public class ConfigurationServices : IConfigurationServices, IPartImportsSatisfiedNotification, ILoggable
    {
        #region Fields

        /// <summary>
        /// Keyed by module Id; Add throws ArgumentException if two factories yield the same Id.
        /// </summary>
        private readonly Dictionary<string, IConfigurationModule> modules = new Dictionary<string, IConfigurationModule>();

        [ImportMany]
        private IEnumerable<IConfigurationModuleFactory> factories;
        #endregion Fields

        #region Properties

        public IEnumerable<IConfigurationModule> Modules
        {
            get
            {
                lock (modules)
                {
                    // Copies the values under the lock, so callers enumerate a snapshot that later
                    // resets or loads cannot change.
                    return modules.Values.ToArray();
                }
            }
        }

        public string Name { get; private set; }

        public string Version { get; private set; }

        public string Description { get; private set; }

        #endregion Properties

        public event EventHandler<ConfigurationModuleUpdatedEventArgs> ModuleUpdated;

        /// <summary>
        /// Replaces every module with a fresh default one from its factory; Name, Version and
        /// Description keep their last loaded values, and no ModuleUpdated is raised.
        /// </summary>
        public Task ResetAsync()
        {
            return Task.Run(() =>
            {
                lock (modules)
                {
                    modules.Clear();

                    SetupModules();
                }
            });
        }

        private void SetupModules()
        {
            foreach (var factory in factories)
            {
                var module = factory.CreateModule();

                modules.Add(module.Id, module);
            }
        }

        #region Nested Types

        /// <summary>
        /// Target for the top-level JSON; with the camel-case resolver its keys are name, version,
        /// description and modules.
        /// </summary>
        class Configuration
        {
            #region Properties

            public string Name { get; set; }
            public string Version { get; set; }
            public string Description { get; set; }
            public JObject Modules { get; set; } = new JObject();

            #endregion Properties
        };

        #endregion Nested Types

        public Task LoadAsync(string jsonText)
        {
            return Task.Run(() =>
            {
                var configuration = new Configuration();

                JsonHelper.Populate(jsonText, configuration);

                Name = configuration.Name;
                Version = configuration.Version;
                Description = configuration.Description;

                lock (modules)
                {
                    foreach (var property in configuration.Modules.Properties())
                    {
                        IConfigurationModule module;

                        // Sections with no matching module are logged as warnings and skipped, so
                        // the remaining sections still load.
                        if (!modules.TryGetValue(property.Name, out module))
                        {
                            this.LogWarning($"Unexpected configuration module \"{property.Name}\" in config.");

                            continue;
                        }

                        // Each section must be a JSON object; any other value fails the cast and
                        // faults the returned task.
                        module.LoadContent((JObject)property.Value);

                        RaiseModuleUpdated(module.Id);
                    }
                }
            });
        }

        public IConfigurationModule GetModuleById(string moduleId)
        {
            lock (modules)
            {
                // Throws KeyNotFoundException for an unknown Id instead of returning null.
                return modules[moduleId];
            }
        }

        private void RaiseModuleUpdated(string moduleId)
        {
            ModuleUpdated.Raise(this, new ConfigurationModuleUpdatedEventArgs(moduleId));
        }

        void IPartImportsSatisfiedNotification.OnImportsSatisfied()
        {
            SetupModules();
        }
    }
}
