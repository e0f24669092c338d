namespace Aldatro.Workbench.ProductionTools.Model
{
    using System.ComponentModel.Composition;

    using Aldatro.Workbench.Framework.Model;
    using Aldatro.Workbench.Framework.Model.Services;

    /// <summary>
    ///   Model for Aldatro Workbench Production tools.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ProductionToolsProject : ProjectBase<ProductionToolsProject.ContractContent, ProductionToolsProject.UserStateContractContent>
    {
        /// <summary>
        ///   The production tools project type identifier.
        /// </summary>
        public const string ProjectTypeId = "prod";

        /// <summary>
        ///   The current project version.
        /// </summary>
        public const string CurrentVersion = "1.0";

        /// <inheritdoc />
        protected override UserStateContractContent GetTypedUserStateContractContent()
        {
            // Returns a new empty user state on every call; the class has no fields, so nothing
            // carries over between calls.
            return new UserStateContractContent();
        }

        /// <summary>
        ///   Defines the Contract with the View and other components
        ///   This object is automatically serialized into the project
        /// </summary>
        /// <seealso cref="ProjectBase{TProject,TUserState}.Content" />
        public class ContractContent
        {
        }

        /// <summary>
        ///   The user state contract content.
        /// </summary>
        /// <seealso cref="ProjectBase{TProject,TUserState}.UserState" />
        /// <seealso cref="IPersistableObject" />
        public class UserStateContractContent
        {
        }

        /// <summary>
        ///   Factory for the Production Tools project
        /// </summary>
        [Export(typeof(IProjectFactory))]
        public class Factory : ProjectFactoryBase<ProductionToolsProject>
        {
            /// <summary>
            /// Ties the factory to ProjectTypeId "prod" and CurrentVersion "1.0", so editing either
            /// constant changes what is passed to the base factory.
            /// </summary>
            public Factory()
                : base(ProductionToolsProject.ProjectTypeId, ProductionToolsProject.CurrentVersion, false)
            { }
        }
    }
}
