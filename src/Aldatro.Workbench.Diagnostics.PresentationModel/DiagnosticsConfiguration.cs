/*
 * Diagnostics configuration module with one flag, registered through an exported factory under the
 * id "diagnostics". The Open Short test control panel reads the flag to set its FieldsVisible
 * property.
 */
using Aldatro.Common.Configuration;
using System.ComponentModel.Composition;

namespace Aldatro.Workbench.Diagnostics.PresentationModel
{
    public class DiagnosticsConfiguration : ConfigurationModuleBase
    {
        public bool OpenShortGadgetSelectionEnabler { get; set; }

        [Export(typeof(IConfigurationModuleFactory))]
        public class Factory : ConfigurationModuleFactoryBase<DiagnosticsConfiguration>
        {
            public override string ModuleId
            {
                get
                {
                    return "diagnostics";
                }
            }
        }
    }
}
