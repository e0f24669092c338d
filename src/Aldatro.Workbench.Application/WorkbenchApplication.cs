/*
 * WPF application object composed through MEF. Once its imports are set, it reads an embedded JSON
 * configuration and passes it to the configuration services. At startup it raises the process
 * priority and merges resource dictionaries from every imported provider. Dispatcher exceptions
 * are logged and marked handled, so they do not end the application.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;
using Aldatro.Common.Configuration;
using Aldatro.Common.Logging;
using Aldatro.Common.Presentation.Resources;

namespace Aldatro.Workbench.Application
{
    [Export]
    internal class WorkbenchApplication : System.Windows.Application, IPartImportsSatisfiedNotification, ILoggable
    {
        public WorkbenchApplication()
        {
            DispatcherUnhandledException += OnUnhandledException;
        }

        [Import]
        private IConfigurationServices configurationServices;

        /// <summary>
        /// Starts as an empty array, so the merge loop still has something to iterate if no import
        /// replaces it.
        /// </summary>
        [ImportMany(typeof(IResourceDictionaryProvider))]
        private IEnumerable<IResourceDictionaryProvider> resourceDictionaryProviders = new IResourceDictionaryProvider[0];

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            this.LogInfo("Application is running");
            // Any failure to raise the priority is only logged, and startup continues.
            try
            {
                System.Diagnostics.Process currentProcess = System.Diagnostics.Process.GetCurrentProcess();
                currentProcess.PriorityClass = System.Diagnostics.ProcessPriorityClass.High;
            }
            catch (Exception ex)
            {
                this.LogError(ex);
            }
            this.MergeExternalResourceDictionaries();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            this.LogInfo("Application is exiting");
            base.OnExit(e);
        }

        /// <summary>
        /// Runs from OnImportsSatisfied, so configurationServices is already set when it is used
        /// here.
        /// </summary>
        private void LoadConfiguration()
        {
            var currentAssembly = Assembly.GetExecutingAssembly();
            // A missing resource only logs a warning, and the configuration stays unloaded.
            if (!currentAssembly.GetManifestResourceNames().Contains("Aldatro.Workbench.Application.config.json"))
            {
                this.LogWarning("Missing configuration file");
                return;
            }

            var fileContents = "";
            using (var stream = currentAssembly.GetManifestResourceStream("Aldatro.Workbench.Application.config.json"))
                using (System.IO.StreamReader sr = new System.IO.StreamReader(stream))
                {
                    fileContents = sr.ReadToEnd();
                }
            if (string.IsNullOrEmpty(fileContents))
            {
                this.LogWarning("Unable to read configuration file");
                return;
            }
            // Blocks on the asynchronous load; a failure in it comes out wrapped in an
            // AggregateException.
            configurationServices.LoadAsync(fileContents).Wait();
        }

        private void MergeExternalResourceDictionaries()
        {
            this.LogInfo("Merging resource dictionaries");
            foreach (var provider in this.resourceDictionaryProviders)
            {
                this.LogInfo("Merging resources from: {0}", provider.GetType());
                foreach (var resourceDictionary in provider.GetResourceDictionaries())
                {
                    this.Resources.MergedDictionaries.Add(resourceDictionary);
                }
            }
        }

        private void OnUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Braces are doubled so the exception text is not read as a format string by the
            // logger, which takes format arguments as in the call to LogInfo in the merge loop.
            this.LogError(e.Exception.ToString().Replace("{", "{{").Replace("}", "}}"));
            // Marking the exception handled keeps the application running after the error.
            e.Handled = true;
        }

        void IPartImportsSatisfiedNotification.OnImportsSatisfied()
        {
            this.LoadConfiguration();
        }
    }
}
