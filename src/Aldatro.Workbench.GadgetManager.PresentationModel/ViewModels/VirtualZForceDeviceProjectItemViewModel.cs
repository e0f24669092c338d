/*
 * Presents a virtual zForce device project item in the workspace with a small device icon. A
 * nested factory, exported to MEF as an IProjectItemViewModelFactory, creates these view models
 * for items carrying the device's type id. Opening the item creates a
 * VirtualZForceDeviceDocumentViewModel.
 */
using System;
using System.ComponentModel.Composition;
using Aldatro.Workbench.Framework.PresentationModel;
using Aldatro.Workbench.Framework.PresentationModel.ViewModels;
using Aldatro.Workbench.GadgetManager.Model.ProjectItems;

namespace Aldatro.Workbench.GadgetManager.PresentationModel.ViewModels
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal class VirtualZForceDeviceProjectItemViewModel :
        GadgetManagerProjectItemViewModelBase<VirtualZForceDeviceProjectItem>
    {
        #region Inner types

        /// <summary>
        /// The factory is private but exported, so MEF finds it by its attribute and no other code
        /// needs to name it.
        /// </summary>
        [Export(typeof(IProjectItemViewModelFactory))]
        private class Factory : ProjectItemViewModelFactoryBase<VirtualZForceDeviceProjectItemViewModel>
        {
            /// <summary>
            /// The type id is what ties this factory to VirtualZForceDeviceProjectItem items.
            /// </summary>
            public Factory()
                : base(VirtualZForceDeviceProjectItem.ProjectItemTypeId)
            {
            }
        }

        #endregion

        public override Uri SmallIconUri
        {
            get { return CreatePackUri("Assets/Images/device.small.png"); }
        }

        protected override IDocumentViewModel CreateDocumentViewModel()
        {
            return CreateDocumentViewModel<VirtualZForceDeviceDocumentViewModel>();
        }
    }
}
