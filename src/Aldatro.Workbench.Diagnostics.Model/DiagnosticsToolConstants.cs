/*
 * Holds shared identifiers for the diagnostics tool's composition group and the tool itself.
 */
namespace Aldatro.Workbench.Diagnostics.Model
{
    public static class DiagnosticsToolConstants
    {
        public const string CompositionGroup = "nn.composition.diagnostics";
        public const string DiagnosticsToolId = "dg";
    }
}
