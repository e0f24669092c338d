namespace Aldatro.Workbench.RobotTools.Model
{
    /// <summary>
    /// Const values are copied into callers at build, so changing them requires rebuilding
    /// dependents.
    /// </summary>
    public class RobotToolsConstants
    {
        /// <summary>
        /// Project id.
        /// </summary>
        public const string ProjectId = "rts";

        /// <summary>
        /// MEF Composition group
        /// </summary>
        public const string CompositionGroup = "nn.composition.rts";
    }
}
