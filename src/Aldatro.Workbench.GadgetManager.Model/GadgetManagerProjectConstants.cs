/*
 * Holds the fixed project identifier and composition group for the gadget manager, and marks the
 * identifier as unique.
 */
namespace Aldatro.Workbench.GadgetManager.Model
{
    public static class GadgetManagerProjectConstants
    {
        public const string ProjectId = "gadget-manager";
        public const string CompositionGroup = "gadget-manager";
        public const bool UniqueProjectId = true;
    }
}
