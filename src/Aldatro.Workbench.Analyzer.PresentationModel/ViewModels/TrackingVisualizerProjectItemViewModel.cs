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
    /// View-model for an instance of the <see cref="TrackingVisualizerProjectItem"/> project item.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class TrackingVisualizerProjectItemViewModel : VisualizerProjectItemViewModelBase<TrackingVisualizerProjectItem>
    {
        /// <summary>
        /// Gets the URI to the icon image to use when the project item is added to the project's project item group.
        /// </summary>
        public override Uri SmallIconUri
        {
            get
            {
                // The small icon is resolved relative to this assembly. The factory below uses the
                // matching large crosshair image for the same item.
                return this.CreatePackUri("Assets/Images/crosshair.small.png");
            }
        }

        /// <summary>
        /// Creates the view model for the content of the document that should be created when opening an instance of this project item.
        /// </summary>
        /// <returns>
        /// An instance of a class that implements the <see cref="IDocumentViewModel" /> interface.
        /// </returns>
        protected override IDocumentViewModel CreateDocumentViewModel()
        {
            // Each opened instance gets its own TrackingVisualizerDocumentViewModel. The factory
            // registers this view model under the key "tracking-visualizer-item" for both
            // visualizer and general project item lookups.
            return this.CreateDocumentViewModel<TrackingVisualizerDocumentViewModel>();
        }

        /// <summary>
        /// The factory for <see cref="TrackingVisualizerProjectItemViewModel"/> instances.
        /// </summary>
        [Export(typeof(IVisualizerProjectItemViewModelFactory))]
        [Export(typeof(IProjectItemViewModelFactory))]
        private class Factory : VisualizerProjectItemViewModelFactory<TrackingVisualizerProjectItemViewModel>
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="Factory"/> class.
            /// </summary>
            public Factory()
                : base("tracking-visualizer-item", "Tracking Visualizer", PackUriHelper.CreateUri("Assets/Images/crosshair.large.png", typeof(Factory).Assembly))
            {
            }
        }
    }
}
