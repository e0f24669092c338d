/*
 * String constants that name the helpers composition group and the helpers tool id.
 */
namespace Aldatro.Workbench.Helpers.Model
{
    public static class HelpersConstants
    {
        public const string CompositionGroup = "nn.composition.helpers";
        public const string HelpersToolId = "helpers";
    }
}
