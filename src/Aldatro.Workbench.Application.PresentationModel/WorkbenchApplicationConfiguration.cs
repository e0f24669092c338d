/*
 * Configuration module holding on/off switches for the quick access bar, the status bar and four
 * toolbar menu items. The nested Factory is exported to MEF as an IConfigurationModuleFactory, and
 * its ModuleId identifies this module as "workbench-application".
 */
using System.ComponentModel.Composition;
using Aldatro.Common.Configuration;

namespace Aldatro.Workbench.Application.PresentationModel
{
    public class WorkbenchApplicationConfiguration : ConfigurationModuleBase
    {
        public bool QuickAccessBarEnabled { get; set; }
        public bool StatusBarEnabled { get; set; }
		public bool ToolBarMenuItemNewEnabled { get; set; }
		public bool ToolBarMenuItemRestoreDefaultLayoutEnabled { get; set; }
		public bool ToolBarMenuItemCloseAllDocumentsEnabled { get; set; }
		public bool ToolBarMenuItemViewEnabled { get; set; }

		public WorkbenchApplicationConfiguration()
        {
        }

        //============================== INNER CLASS ===============================//

        [Export(typeof(IConfigurationModuleFactory))]
        public class Factory : ConfigurationModuleFactoryBase<WorkbenchApplicationConfiguration>
        {
            public override string ModuleId { get { return "workbench-application"; } }
        }
    }
}
