/*
 * Project item view model for a recorder channel. It supplies the channel icon and opens a
 * RecorderChannelDocumentViewModel as its document. Its exported factory links it to the
 * "recorder-channel-item" type id.
 */
using System;
using System.ComponentModel.Composition;
using Aldatro.Common.PresentationModel.Assets;
using Aldatro.Workbench.Framework.PresentationModel;
using Aldatro.Workbench.GadgetManager.Model.ProjectItems;

namespace Aldatro.Workbench.GadgetManager.PresentationModel.ViewModels
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal class RecorderChannelProjectItemViewModel :
        GadgetManagerProjectItemViewModelBase<RecorderChannelProjectItem>
    {
        public override Uri SmallIconUri =>
            CreatePackUri("Assets/Images/channel.small.png");

        /// <summary>
        /// The id passed to the base must match the type string used when channels are created, as
        /// in RecorderProjectItemViewModel.OnCreateChannel.
        /// </summary>
        [Export(typeof(IProjectItemViewModelFactory))]
        private class Factory :
            ProjectItemViewModelFactoryBase<RecorderChannelProjectItemViewModel>
        {
            public Factory()
                : base("recorder-channel-item")
            {
            }
        }

        protected override Framework.PresentationModel.ViewModels.IDocumentViewModel CreateDocumentViewModel()
        {
            return CreateDocumentViewModel<RecorderChannelDocumentViewModel>();
        }
    }
}
