/*
 * Item view model for an IrPdTestProjectItem in a DiagnosticsProject: it supplies the item's small
 * icon, and when a document is requested it creates an IrPdTestDocumentViewModel. The nested
 * factory is exported as IProjectItemViewModelFactory and is tied to this view model type through
 * its generic base.
 */
using System;
using System.ComponentModel.Composition;
using Aldatro.Workbench.Diagnostics.Model;
using Aldatro.Workbench.Diagnostics.Model.ProjectItems;
using Aldatro.Workbench.Diagnostics.PresentationModel.ViewModels.Documents;
using Aldatro.Workbench.Framework.PresentationModel;
using Aldatro.Workbench.Framework.PresentationModel.ViewModels;

namespace Aldatro.Workbench.Diagnostics.PresentationModel.ViewModels.ProjectItems
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal class IrPdTestProjectItemViewModel : ProjectItemViewModelBase<IrPdTestProjectItem, DiagnosticsProject>
    {
        public override Uri SmallIconUri
        {
            // The same image path as the other diagnostics items, turned into a URI by
            // CreatePackUri.
            get { return CreatePackUri("Assets/Images/dg.small.png"); }
        }

        protected override IDocumentViewModel CreateDocumentViewModel()
        {
            return CreateDocumentViewModel<IrPdTestDocumentViewModel>();
        }

        [Export(typeof(IProjectItemViewModelFactory))]
        private class Factory : ProjectItemViewModelFactoryBase<IrPdTestProjectItemViewModel>
        {
            public Factory() : base("dg-irpdtest-item")
            {
            }
        }
    }
}
