/*
 * The project item view model of an air visualizer. It gives a small icon by pack URI, and it
 * opens an AirVisualizerDocumentViewModel as its document.
 */
namespace Aldatro.Workbench.Analyzer.PresentationModel.ViewModels
{
    using System;
    using System.ComponentModel.Composition;

    using Aldatro.Common.Utils;
    using Aldatro.Workbench.Analyzer.Model.ProjectItems;
    using Aldatro.Workbench.Analyzer.PresentationModel.ViewModels.Documents;
    using Aldatro.Workbench.Framework.PresentationModel;
    using Aldatro.Workbench.Framework.PresentationModel.ViewModels;

    /// <summary>
    /// View-model for an instance of the <see cref="AirVisualizerProjectItem"/> project item.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class AirVisualizerProjectItemViewModel : VisualizerProjectItemViewModelBase<AirVisualizerProjectItem>
    {
        public override Uri SmallIconUri => this.CreatePackUri("Assets/Images/air.small.png");

        protected override IDocumentViewModel CreateDocumentViewModel()
        {
            return this.CreateDocumentViewModel<AirVisualizerDocumentViewModel>();
        }

        /// <summary>
        /// Through the IVisualizerProjectItemViewModelFactory export, AnalyzerProjectViewModel
        /// imports this factory and offers "New Air Visualizer" in its Add submenu.
        /// </summary>
        [Export(typeof(IVisualizerProjectItemViewModelFactory))]
        [Export(typeof(IProjectItemViewModelFactory))]
        private class Factory : VisualizerProjectItemViewModelFactory<AirVisualizerProjectItemViewModel>
        {
            /// <summary>
            /// The type id links the factory to AirVisualizerProjectItem. The caption also becomes
            /// the default name in the create dialog.
            /// </summary>
            public Factory()
                : base(AirVisualizerProjectItem.ProjectItemTypeId, "Air Visualizer", PackUriHelper.CreateUri("Assets/Images/air.large.png", typeof(Factory).Assembly))
            {
            }
        }
    }
}
