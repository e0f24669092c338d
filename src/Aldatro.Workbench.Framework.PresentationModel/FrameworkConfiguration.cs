/*
 * Holds framework-wide UI switches as a configuration module. The nested Factory is exported to
 * MEF as an IConfigurationModuleFactory under the module id "framework".
 */
namespace Aldatro.Workbench.Framework.PresentationModel
{
    using System.ComponentModel.Composition;
    using Aldatro.Common.Configuration;

    public class FrameworkConfiguration : ConfigurationModuleBase
    {
        public FrameworkConfiguration()
        {
        }

        public bool ContextMenuEnabled { get; set; }

        public bool CanCloseDocument { get; set; }

        public bool CanFloatDocument { get; set; }

        public bool CanFloatUtility { get; set; }

        public bool CanHideUtility { get; set; }

        public bool CanRemoveProjectItem { get; set; }

        /// <summary>
        /// The generic base is given FrameworkConfiguration as its module type; ModuleId is the
        /// only member this subclass supplies.
        /// </summary>
        [Export(typeof(IConfigurationModuleFactory))]
        public class Factory : ConfigurationModuleFactoryBase<FrameworkConfiguration>
        {
            public override string ModuleId => "framework";
        }
    }
}
