/*
 * Holds on/off switches for parts of the gadget manager UI, exposed as a configuration module. A
 * nested factory is exported through MEF as an IConfigurationModuleFactory and identifies the
 * module as "gadget-manager". The generic base ties the factory to GadgetManagerConfiguration.
 * Each property is a plain auto-property, so nothing in this class validates or reacts to the
 * values.
 */
using System.ComponentModel.Composition;

using Aldatro.Common.Configuration;

namespace Aldatro.Workbench.GadgetManager.PresentationModel
{
    public class GadgetManagerConfiguration :
        ConfigurationModuleBase
    {
        public bool SizeRestrictionEnabled { get; set; }

        public bool DetectionModeEnabled { get; set; }

        public bool DeviceInformationSectionEnabled { get; set; }

        public bool DeviceControlPanelDeviceSelectionEnabled { get; set; }

        public bool DeviceControlPanelModeDetectionEnabled { get; set; }

        public bool DeviceControlPanelModePdSignalsEnabled { get; set; }

        public bool DeviceControlPanelModeLedLevelsEnabled { get; set; }

        public bool DeviceControlPanelModeDetectionHidEnabled { get; set; }

        public bool DeviceControlPanelModeGesturesEnabled { get; set; }

        public bool GadgetControlPanelSectionEnabled { get; set; }

        public bool CreateGadgetNotificationEnabled { get; set; }

        /// <summary>
        /// The MEF export is what makes this factory discoverable by the composition container.
        /// </summary>
        [Export(typeof(IConfigurationModuleFactory))]
        public class Factory : ConfigurationModuleFactoryBase<GadgetManagerConfiguration>
        {
            /// <summary>
            /// Identifier for this module. Changing it changes the key the module is known by.
            /// </summary>
            public override string ModuleId =>
                "gadget-manager";
        }
    }
}
