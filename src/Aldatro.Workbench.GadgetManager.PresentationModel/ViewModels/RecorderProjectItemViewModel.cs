/*
 * Project item view model for a recorder. It supplies the recorder icon, opens a
 * RecorderDocumentViewModel as its document, and adds an "Add > New Channel" context-menu entry.
 * That entry asks for a channel name through CreateRecorderChannelDialogViewModel, then creates a
 * "recorder-channel-item" child, which RecorderChannelProjectItemViewModel's factory handles.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using Aldatro.Common.PresentationModel.Assets;
using Aldatro.Workbench.Framework.Model.GadgetModel;
using Aldatro.Workbench.Framework.PresentationModel;
using Aldatro.Workbench.Framework.PresentationModel.ViewModels.ContextMenu;
using Aldatro.Workbench.GadgetManager.Model.ProjectItems;

namespace Aldatro.Workbench.GadgetManager.PresentationModel.ViewModels
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal class RecorderProjectItemViewModel :
        GadgetManagerProjectItemViewModelBase<RecorderProjectItem>
    {
        public override Uri SmallIconUri =>
            CreatePackUri("Assets/Images/recorder.small.png");

        /// <summary>
        /// Exported so the composition container finds it. "recorder-item" links this view model to
        /// recorder items.
        /// </summary>
        [Export(typeof(IProjectItemViewModelFactory))]
        private class Factory :
            ProjectItemViewModelFactoryBase<RecorderProjectItemViewModel>
        {
            public Factory()
                : base("recorder-item")
            {
            }
        }

        protected override Framework.PresentationModel.ViewModels.IDocumentViewModel CreateDocumentViewModel()
        {
            return CreateDocumentViewModel<RecorderDocumentViewModel>();
        }

        /// <summary>
        /// The "add" entries are registered before the base contributes its own items.
        /// </summary>
        protected override void OnPopulateContextMenu(IContextMenuBuilder contextMenu)
        {
            contextMenu.ForCategory("add", category =>
            {
                category.AddMenuItem("Add", subMenu =>
                {
                    subMenu.AddAsyncMenuItem("New Channel", OnCreateChannel);
                });
            });

            base.OnPopulateContextMenu(contextMenu);
        }

        /// <summary>
        /// The name is prefilled with the first output of the gadget's first device. The
        /// null-conditional chain yields null when there is no device or no output, so the field
        /// starts empty.
        /// </summary>
        private async Task OnCreateChannel()
        {
            var channel = Model.Gadget.Devices.FirstOrDefault()?.Outputs.FirstOrDefault()?.Name;

            using (var dialogViewModel = ViewModelFactory.CreateViewModel<CreateRecorderChannelDialogViewModel>())
            {
                dialogViewModel.Name = channel;

                var ok =
                    await DialogServices.ShowDialog(
                        dialogViewModel,
                        "Channel Settings",
                        true,
                        false,
                        "OK");

                // Cancelling creates nothing.
                if (!ok)
                {
                    return;
                }

                // The type string must match RecorderChannelProjectItemViewModel's factory id. The
                // name is whatever the user left in the dialog.
                CreateProjectItemAndViewModel(
                    "recorder-channel-item",
                    dialogViewModel.Name);
            }
        }
    }
}
