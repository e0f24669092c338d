/*
 * Holds the production tools composition group name and the tool identifier string.
 */
namespace Aldatro.Workbench.ProductionTools.Model
{
    public static class ProductionToolsConstants
    {
        public const string CompositionGroup = "nn.composition.production";
        public const string ProductionToolsId = "prod";
    }
}
