/*
 * Holds the analyzer module's settings as two nested groups, one for the signal visualizer and one
 * for the tracking visualizer, and exports a factory that registers them under module id
 * "analyzer". Resetting the module runs the base reset and then resets each group, and each
 * group's reset sets its single flag back to true.
 */
using System.ComponentModel.Composition;

using Aldatro.Common.Configuration;

namespace Aldatro.Workbench.Analyzer.Model
{
    public class AnalyzerConfiguration : ConfigurationModuleBase
    {
        #region API

        public SignalVisualizerConfiguration SignalsVisualizer { get; set; } = new SignalVisualizerConfiguration();
        public TrackingVisualizerConfiguration TrackingVisualizer { get; set; } = new TrackingVisualizerConfiguration();

        /// <summary>
        /// The base reset runs first, then both groups. After a reset, layout editing and
        /// device/channel selection are both enabled.
        /// </summary>
        protected override void OnReset()
        {
            base.OnReset();

            SignalsVisualizer.Reset();
            TrackingVisualizer.Reset();
        }

        #endregion


        #region ModuleFactory: Factory

        /// <summary>
        /// Exported through MEF as IConfigurationModuleFactory so the configuration system can
        /// discover it, keyed by ModuleId.
        /// </summary>
        [Export(typeof(IConfigurationModuleFactory))]
        public class Factory : ConfigurationModuleFactoryBase<AnalyzerConfiguration>
        {
            #region IConfigurationModuleFactory Members

            public override string ModuleId => "analyzer";

            #endregion
        }

        #endregion

        #region SignalVisualizerConfiguration

        public class SignalVisualizerConfiguration
        {
            public bool CanEditLayout { get; set; }

            public void Reset()
            {
                CanEditLayout = true;
            }
        }

        #endregion

        #region TrackingVisualizerConfiguration

        public class TrackingVisualizerConfiguration
        {
            public bool CanSelectDeviceAndChannel { get; set; }

            public void Reset()
            {
                CanSelectDeviceAndChannel = true;
            }
        }

        #endregion
    }
}
