/*
 * Defines the production tools' configuration module, which a MEF-exported factory creates and
 * registers under its module id, with a nested section for the light guide validation test. A
 * reset first runs the base reset and then sets both of that section's edit permissions back to
 * true.
 */
namespace Aldatro.Workbench.ProductionTools.Model
{
    using System.ComponentModel.Composition;

    using Aldatro.Common.Configuration;

    /// <summary>
    ///   The production tools' configuration module ("production-tools"): what an operator may edit in a light guide validation test.
    /// </summary>
    public class ProductionToolsConfiguration : ConfigurationModuleBase
    {
        public LightGuideValidationConfiguration LightGuideValidation { get; set; } = new LightGuideValidationConfiguration();

        protected override void OnReset()
        {
            base.OnReset();

            this.LightGuideValidation.Reset();
        }

        [Export(typeof(IConfigurationModuleFactory))]
        public class Factory : ConfigurationModuleFactoryBase<ProductionToolsConfiguration>
        {
            public override string ModuleId => "production-tools";
        }

        public class LightGuideValidationConfiguration
        {
            public bool CanEditLimits { get; set; }

            public bool CanEditAxes { get; set; }

            /// <summary>
            /// A freshly constructed section has both flags false, because bools default to false,
            /// until Reset runs.
            /// </summary>
            public void Reset()
            {
                this.CanEditLimits = true;
                this.CanEditAxes = true;
            }
        }
    }
}
