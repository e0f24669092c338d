/*
 * Entry point that lets only one process hold a shared named lock, builds the IoC container, sets
 * up logging from it, and then resolves the application and its main window and runs them until
 * exit.
 */
using System;
using Aldatro.Common.Ioc;
using Aldatro.Common.Logging;
using Aldatro.Common.Utils;
using Aldatro.Workbench.Application.Presentation.Views;

namespace Aldatro.Workbench.Application
{
    internal class Program
    {
        [STAThread]
        static void Main()
        {
            // The lock name also covers the firmware updater, so a running updater blocks the
            // workbench too; any process after the first shows a message and returns.
            using (var instanceLock = new SingleInstanceGuard("AldatroWorkbenchAndUpdateFirmware", true))
            {
                if (!instanceLock.IsFirstInstance)
                {
                    System.Windows.MessageBox.Show("Another instance of Aldatro Workbench or Update Firmware is already running, this one will be closed.");
                    return;
                }

                using (var container = new Container())
                {
                    // Done first, so logging is set up from the container before the first logger
                    // is requested and before the application is resolved.
                    InitializeLogging(container);
                    var logger = LogManager.Current.GetLogger<Program>();
                    logger.Info("Starting application");
                    var app = container.Resolve<WorkbenchApplication>();
                    var window = container.Resolve<WorkbenchWindow>();
                    // Blocks until the application shuts down, so the container is disposed only
                    // after Run returns.
                    app.Run(window);
                    logger.Info("Shutting down application");
                }
            }
        }

        private static void InitializeLogging(Container container)
        {
            LogManager.Initialize(container.Resolve<CompositeLoggerProvider>());
        }
    }
}
