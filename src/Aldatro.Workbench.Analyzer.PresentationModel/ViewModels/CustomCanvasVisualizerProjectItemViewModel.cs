/*
 * The project item view model of a custom canvas visualizer. It gives a small icon by pack URI,
 * and it opens a CustomCanvasVisualizerDocumentViewModel as its document.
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
    /// View-model for an instance of the <see cref="CustomCanvasVisualizerProjectItem"/> project item.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class CustomCanvasVisualizerProjectItemViewModel : VisualizerProjectItemViewModelBase<CustomCanvasVisualizerProjectItem>
    {
        public override Uri SmallIconUri => this.CreatePackUri("Assets/Images/canvas.small.png");

        protected override IDocumentViewModel CreateDocumentViewModel()
        {
            return this.CreateDocumentViewModel<CustomCanvasVisualizerDocumentViewModel>();
        }

        /// <summary>
        /// Through the IVisualizerProjectItemViewModelFactory export, AnalyzerProjectViewModel
        /// imports this factory and offers "New Custom Canvas Visualizer" in its Add submenu.
        /// </summary>
        [Export(typeof(IVisualizerProjectItemViewModelFactory))]
        [Export(typeof(IProjectItemViewModelFactory))]
        private class Factory : VisualizerProjectItemViewModelFactory<CustomCanvasVisualizerProjectItemViewModel>
        {
            /// <summary>
            /// The type id links the factory to CustomCanvasVisualizerProjectItem. The caption is
            /// also the name the create dialog proposes.
            /// </summary>
            public Factory()
                : base(CustomCanvasVisualizerProjectItem.ProjectItemTypeId, "Custom Canvas Visualizer", PackUriHelper.CreateUri("Assets/Images/canvas.large.png", typeof(Factory).Assembly))
            {
            }
        }
    }
}
