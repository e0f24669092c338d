/*
 * Keeps one plugin view model under a custom canvas visualizer section in step with the plugin
 * that the project item currently holds. After initialization, and again each time the model
 * reports that its plugin has changed, it picks the imported factory whose plugin item id matches
 * the plugin's type id and asks it to build a view model for this section. Just before the model
 * switches plugins, the existing plugin view model is removed. PluginViewModel is found by
 * scanning the child view models, so a property-changed notice follows each removal or creation.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Aldatro.Common.PresentationModel.ViewModels;
using Aldatro.Workbench.Analyzer.Model.ProjectItems;

namespace Aldatro.Workbench.Analyzer.PresentationModel.ViewModels
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export]
    public class CustomCanvasVisualizerPluginSectionViewModel
        : AnalyzerSectionViewModelBase<CustomCanvasVisualizerProjectItem>
    {
        /// <summary>
        /// Filled by composition with every exported factory; one of them is chosen per plugin type
        /// id.
        /// </summary>
        [ImportMany]
        private IEnumerable<ICustomCanvasPluginViewModelFactory> customCanvasPluginViewModelFactories = null;

        public CustomCanvasVisualizerPluginSectionViewModel()
            : base(null, null, "Plugin Visualization")
        {
        }

        /// <summary>
        /// Yields null when no child implements the plugin interface, for example when no plugin is
        /// selected.
        /// </summary>
        public ICustomCanvasPluginViewModel PluginViewModel => ChildViewModels
            .OfType<ICustomCanvasPluginViewModel>()
            .FirstOrDefault();

        protected override void OnSubscribeToModel()
        {
            Model.CustomCanvasPluginChanging += OnCustomCanvasPluginChanging;
            Model.CustomCanvasPluginChanged += OnCustomCanvasPluginChanged;

            base.OnSubscribeToModel();
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();

            AddPluginViewModelForCurrentPlugin();
        }

        protected override void OnUnsubscribeFromModel()
        {
            Model.CustomCanvasPluginChanging -= OnCustomCanvasPluginChanging;
            Model.CustomCanvasPluginChanged -= OnCustomCanvasPluginChanged;

            base.OnUnsubscribeFromModel();
        }

        private void RemoveCurrentPluginViewModel()
        {
            // Nothing is removed when no plugin view model exists, such as when the previous
            // plugin had no matching factory.
            if (PluginViewModel == null)
            {
                return;
            }

            RemoveChildViewModel(PluginViewModel);

            NotifyPropertyChanged(nameof(PluginViewModel));
        }

        private void AddPluginViewModelForCurrentPlugin()
        {
            var plugin = Model.GetCustomCanvasPlugin();

            if (plugin == null)
            {
                return;
            }

            // If no factory matches, the section stays without a plugin view model and no notice
            // is raised.
            var pluginViewModelFactory = customCanvasPluginViewModelFactories.FirstOrDefault(f =>
                f.PluginProjectItemId == plugin.TypeId);

            if (pluginViewModelFactory is null)
            {
                return;
            }

            pluginViewModelFactory.CreateViewModel(this, plugin);

            NotifyPropertyChanged(nameof(PluginViewModel));
        }

        private void OnCustomCanvasPluginChanging(object sender, System.EventArgs e)
        {
            RemoveCurrentPluginViewModel();
        }

        private void OnCustomCanvasPluginChanged(object sender, System.EventArgs e)
        {
            AddPluginViewModelForCurrentPlugin();
        }
    }
}
