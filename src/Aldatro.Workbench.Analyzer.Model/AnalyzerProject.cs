/*
 * Defines the analyzer project type. Its exported factory creates it with id "analyzer" and
 * version "1.0". The project re-publishes the gadget service's GadgetAdded notifications as its
 * own GadgetAdded event, with the project as sender. The subscription is made in OnReady and
 * removed in DisposeManaged, so forwarding happens only between those two calls. Both contract
 * content classes declare no members.
 */
using System;
using System.ComponentModel.Composition;

using Aldatro.Workbench.Framework.Model;
using Aldatro.Workbench.Framework.Model.GadgetModel;
using Aldatro.Workbench.Framework.Model.GadgetModel.Services;
using Aldatro.Workbench.Framework.Model.Services;

namespace Aldatro.Workbench.Analyzer.Model
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class AnalyzerProject : ProjectBase<AnalyzerProject.ContractContent, AnalyzerProject.UserStateContractContent>
    {
        #region ProjectFactory: Factory

        [Export(typeof(IProjectFactory))]
        public class Factory : ProjectFactoryBase<AnalyzerProject>
        {
            public Factory()
            : base("analyzer", AnalyzerProject.CurrentVersion, false)
            {
            }
        }

        #endregion


        #region GadgetAdded

        public event EventHandler<IVirtualGadget> GadgetAdded;

        #endregion


        public const string CurrentVersion = "1.0";


        /// <summary>
        /// Filled by MEF import. OnReady and DisposeManaged both dereference it, so composition
        /// must finish before either runs.
        /// </summary>
        [Import]
        private IVirtualGadgetServices virtualGadgetServices;


        #region ProjectBase<ContractContent, UserStateContractContent> Members

        protected override void OnReady()
        {
            base.OnReady();

            this.virtualGadgetServices.GadgetAdded += OnGadgetAdded;
        }

        /// <summary>
        /// Unsubscribes before base disposal so the gadget service stops calling OnGadgetAdded on a
        /// project that is being disposed.
        /// </summary>
        protected override void DisposeManaged()
        {
            this.virtualGadgetServices.GadgetAdded -= OnGadgetAdded;

            base.DisposeManaged();
        }

        #endregion

        #region API

        /// <summary>
        /// Replaces the service as sender with this project and passes the gadget through
        /// unchanged.
        /// </summary>
        private void OnGadgetAdded(object sender, IVirtualGadget virtualGadget)
        {
            this.GadgetAdded.Raise(this, virtualGadget);
        }

        #endregion

        #region Contract Content

        public class ContractContent
        {
        }

        public class UserStateContractContent
        {
        }

        #endregion
    }
}
