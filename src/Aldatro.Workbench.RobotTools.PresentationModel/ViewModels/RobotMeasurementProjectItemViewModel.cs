/*
 * Tree-node view model for a robot measurement item in a Robot Tools project. It supplies the
 * item's small icon from the assembly's assets and builds a RobotMeasurementDocumentViewModel
 * whenever a document is requested. A nested factory, exported to MEF as
 * IProjectItemViewModelFactory, ties the type id "rts-robotmeasurement-item" to this view model.
 */
using System;
using System.ComponentModel.Composition;
using Aldatro.Workbench.Framework.Model.Services;
using Aldatro.Workbench.Framework.PresentationModel;
using Aldatro.Workbench.Framework.PresentationModel.ViewModels;
using Aldatro.Workbench.Framework.PresentationModel.ViewModels.ContextMenu;
using Aldatro.Workbench.RobotTools.Model;
using Aldatro.Workbench.RobotTools.Model.ProjectItems;

namespace Aldatro.Workbench.RobotTools.PresentationModel.ViewModels
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class RobotMeasurementProjectItemViewModel : ProjectItemViewModelBase<RobotMeasurementProjectItem, RobotToolsProject>
    {
        public override Uri SmallIconUri
        {
            get
            {
                return CreatePackUri("Assets/Images/rts.small.png");
            }
        }

        protected override IDocumentViewModel CreateDocumentViewModel()
        {
            return CreateDocumentViewModel<RobotMeasurementDocumentViewModel>();
        }

        /// <summary>
        /// The same id string is passed by RobotToolsProjectViewModel when its context menu creates
        /// a new item.
        /// </summary>
        [Export(typeof(IProjectItemViewModelFactory))]
        private class Factory : ProjectItemViewModelFactoryBase<RobotMeasurementProjectItemViewModel>
        {
            public Factory()
                : base("rts-robotmeasurement-item")
            {
            }
        }
    }
}
