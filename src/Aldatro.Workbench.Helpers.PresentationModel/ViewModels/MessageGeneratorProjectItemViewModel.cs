/*
 * View model for a message generator project item that belongs to a HelperProject. A private
 * nested Factory, exported to MEF as an IProjectItemViewModelFactory under
 * "message-generator-project-item", ties that item type id to this class. Opening the item yields
 * a MessageGeneratorDocumentViewModel, and the item shows the helpers small icon from a pack URI.
 */
using Aldatro.Workbench.Framework.PresentationModel;
using Aldatro.Workbench.Framework.PresentationModel.ViewModels;
using Aldatro.Workbench.Helpers.Model;
using System;
using System.ComponentModel.Composition;

namespace Aldatro.Workbench.Helpers.PresentationModel.ViewModels
{
    [Export, PartCreationPolicy(CreationPolicy.NonShared)]
    public class MessageGeneratorProjectItemViewModel : ProjectItemViewModelBase<MessageGeneratorProjectItem, HelperProject>
    {
        [Export(typeof(IProjectItemViewModelFactory))]
        private class Factory : ProjectItemViewModelFactoryBase<MessageGeneratorProjectItemViewModel>
        {
            public Factory()
                : base("message-generator-project-item")
            {
            }
        }

        public override Uri SmallIconUri => CreatePackUri("Assets/Images/helpers.small.png");

        protected override IDocumentViewModel CreateDocumentViewModel()
        {
            return CreateDocumentViewModel<MessageGeneratorDocumentViewModel>();
        }

    }
}
