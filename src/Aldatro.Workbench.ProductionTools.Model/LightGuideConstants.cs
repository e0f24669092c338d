/*
 * Holds two string constants: a composition group name and a tool identifier.
 */
namespace Aldatro.Workbench.ProductionTools.Model
{
    public static class LightGuideConstants
    {
		public const string CompositionGroup = "nn.composition.lightguide";
		public const string LightGuideToolId = "lg";
    }
}
