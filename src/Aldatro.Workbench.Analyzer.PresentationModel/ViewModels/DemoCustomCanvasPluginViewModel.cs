/*
 * Passes the demo plugin item's average signal value, and the least and greatest average, through
 * as nullable properties. Each Data event of the model raises change notifications for all three.
 * Instances come from the nested Factory through IViewModelFactory. They start with no parent and
 * no model, and get both in the explicit Initialize.
 */
using System.ComponentModel.Composition;
using Aldatro.Common.Model;
using Aldatro.Common.Model.Channels;
using Aldatro.Common.PresentationModel.ViewModels;
using Aldatro.Workbench.Analyzer.Model.ProjectItems;
using Aldatro.Workbench.Framework.PresentationModel;

namespace Aldatro.Workbench.Analyzer.PresentationModel.ViewModels
{
    /// <summary>
    /// Shows the demo plugin's average signal value with the least and the greatest seen so far.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export]
    public class DemoCustomCanvasPluginViewModel
        : HierarchicalViewModelBase<DemoCustomCanvasPluginProjectItem>, ICustomCanvasPluginViewModel, IViewModelInitialization<DemoCustomCanvasPluginProjectItem>
    {
        /// <summary>
        /// The base receives null parent and model. Initialize sets the real ones after
        /// construction.
        /// </summary>
        public DemoCustomCanvasPluginViewModel()
            : base(null, null)
        {
        }

        /// <summary>
        /// The value is read from the model on each get, with no copy kept, so a change
        /// notification is enough to refresh a binding.
        /// </summary>
        public double? AverageSignalValue => Model.AverageSignalValue;

        public double? MinAverageSignalValue => Model.MinAverageSignalValue;

        public double? MaxAverageSignalValue => Model.MaxAverageSignalValue;

        protected override void OnSubscribeToModel()
        {
            base.OnSubscribeToModel();
            Model.Data += OnData;
        }

        protected override void OnUnsubscribeFromModel()
        {
            // Model may still be null here, because the constructor gives none.
            if (Model != null)
            {
                Model.Data -= OnData;
            }
            base.OnUnsubscribeFromModel();
        }

        /// <summary>
        /// No values travel with the event: listeners re-read all three properties from the model.
        /// </summary>
        private void OnData(object sender, ChannelDataEventArgs<IChannelData> e)
        {
            NotifyPropertyChanged(nameof(AverageSignalValue));
            NotifyPropertyChanged(nameof(MinAverageSignalValue));
            NotifyPropertyChanged(nameof(MaxAverageSignalValue));
        }

        /// <summary>
        /// The caption is not used.
        /// </summary>
        void IViewModelInitialization<DemoCustomCanvasPluginProjectItem>.Initialize(IHierarchicalViewModel parentViewModel, DemoCustomCanvasPluginProjectItem model, string caption)
        {
            ParentViewModel = parentViewModel;
            Model = model;
        }

        [Export(typeof(ICustomCanvasPluginViewModelFactory))]
        private class Factory : ICustomCanvasPluginViewModelFactory
        {
            [Import]
            private IViewModelFactory viewModelFactory = null;

            /// <summary>
            /// This id matches the factory to DemoCustomCanvasPluginProjectItem items.
            /// </summary>
            public string PluginProjectItemId => DemoCustomCanvasPluginProjectItem.ProjectItemTypeId;

            public string Caption => "Demo";

            public ICustomCanvasPluginViewModel CreateViewModel(IHierarchicalViewModel parentViewmodel, ICustomCanvasPluginProjectItem projectItem)
            {
                // The cast throws InvalidCastException if the item is of another type.
                return viewModelFactory.CreateViewModel<DemoCustomCanvasPluginViewModel, DemoCustomCanvasPluginProjectItem>(
                    parentViewmodel, (DemoCustomCanvasPluginProjectItem)projectItem);
            }
        }
    }
}
