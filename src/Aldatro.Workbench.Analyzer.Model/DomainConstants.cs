/*
 * String identifiers for the analyzer project and its analyzer, visualizer and simulator tools,
 * held as compile-time constants.
 */
namespace Aldatro.Workbench.Analyzer.Model
{
    public static class AnalyzerProjectConstants
    {
        public const string ProjectId = "analyzer";
        public const string CompositionGroup = "nn.composition.analyzer";
    }

    public static class AnalyzerToolConstants
    {
        /// <summary>
        /// Holds the same value as AnalyzerProjectConstants.CompositionGroup, so edit both together
        /// to keep them equal.
        /// </summary>
        public const string CompositionGroup = "nn.composition.analyzer";

        public const string AnalyzerToolId = "analyzer";
        public const string VisualizerToolId = "visualizer";
        public const string SimulatorToolId = "simulator";
    }
}
