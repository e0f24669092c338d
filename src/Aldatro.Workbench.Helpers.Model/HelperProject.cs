/*
 * Declares the helpers project type for MEF composition: an exported, non-shared project built on
 * ProjectBase, with two empty nested classes as its contract and user-state contract. The
 * lifecycle hooks only call the base class, and the user-state round trip carries no data. A
 * nested factory, exported as IProjectFactory, passes the project type id and version to its base.
 */
using Aldatro.Common.Logging;
using Aldatro.Workbench.Framework.Model;
using Aldatro.Workbench.Framework.Model.Services;
using System.ComponentModel.Composition;

namespace Aldatro.Workbench.Helpers.Model
{
    /// <summary>
    /// NonShared makes MEF create a new HelperProject for each import instead of reusing one
    /// instance.
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.NonShared)]
    public class HelperProject : ProjectBase<HelperProject.ContractContent, HelperProject.UserStateContractContent>, ILoggable
    {
        #region Project

        protected override void OnCreated()
        {
            base.OnCreated();
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();
        }

        protected override void OnSaved()
        {
            base.OnSaved();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Nothing is read from the incoming content because it has no members to restore.
        /// </summary>
        protected override void InitializeFromTypedUserStateContractContent(HelperProject.UserStateContractContent typedUserStateContract)
        {
        }

        /// <summary>
        /// Returns a fresh empty instance on each call, so saved user state is always an empty
        /// object.
        /// </summary>
        protected override HelperProject.UserStateContractContent GetTypedUserStateContractContent()
        {
            return new HelperProject.UserStateContractContent();
        }

        #endregion

        public const string ProjectTypeId = "helpers";
        public const string CurrentVersion = "1.0";

        public HelperProject()
        {
        }

        public class ContractContent
        {
            public ContractContent()
            {
                
            }
        }

        public class UserStateContractContent
        {
            public UserStateContractContent()
            {
                
            }
        }

		[Export(typeof(IProjectFactory))]
        public class Factory : ProjectFactoryBase<HelperProject>
		{
            public Factory()
                : base(HelperProject.ProjectTypeId, HelperProject.CurrentVersion, false)
            {
            }
		}
    }
}
