namespace Aldatro.Workbench.RobotTools.Model
{
    using System.ComponentModel.Composition;
    using Aldatro.Workbench.Framework.Model;
    using Aldatro.Workbench.Framework.Model.Services;

    /// <summary>
    /// Common project implementation.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class RobotToolsProject : ProjectBase<RobotToolsProject.ContractContent, RobotToolsProject.UserStateContractContent>
    {
        /// <summary>
        /// Project ID
        /// </summary>
        public const string ProjectId = "rts";

        /// <summary>
        /// Current project version.
        /// </summary>
        public const string CurrentVersion = "1.0";

        /// <summary>
        /// ProjectBase needs both contract types, and both are empty here. Because of NonShared,
        /// every MEF import of RobotToolsProject gets its own instance.
        /// </summary>
        public class ContractContent 
        {
        }

        public class UserStateContractContent
        {
        }

        /// <summary>
        /// Common project factory implementation.
        /// </summary>
        [Export(typeof(IProjectFactory))]
        public class Factory : ProjectFactoryBase<RobotToolsProject>
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="Factory"/> class.
            /// </summary>
            public Factory()
                : base(ProjectId, RobotToolsProject.CurrentVersion, false)
            {
            }
        }
    }
}
