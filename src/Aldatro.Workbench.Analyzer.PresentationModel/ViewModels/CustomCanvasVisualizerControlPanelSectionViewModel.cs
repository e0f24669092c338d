/*
 * Lets the user pick which custom canvas plugin a visualizer project item uses. At initialization
 * it builds the option list from the imported factories, one option per factory caption and plugin
 * item id, with a "(None)" option holding null at the front. It then preselects the option whose
 * id matches the model. When the selection changes and a plugin is already set, the user is asked
 * to confirm that the canvas state will be discarded. Declining restores the previous option,
 * while confirming passes the new id to the model, which is null for "(None)".
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using Aldatro.Common.Model;
using Aldatro.Common.Model.Channels;
using Aldatro.Common.PresentationModel.ViewModels;
using Aldatro.Workbench.Analyzer.Model.ProjectItems;

namespace Aldatro.Workbench.Analyzer.PresentationModel.ViewModels
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export]
    public class CustomCanvasVisualizerControlPanelSectionViewModel
        : VisualizerControlPanelSectionViewModelBase<CustomCanvasVisualizerProjectItem>
    {
        /// <summary>
        /// Static, so every section shares the same "(None)" option object; its null value stands
        /// for no plugin.
        /// </summary>
        private static SelectableOption<string> emptySelectablePluginId =
            new SelectableOption<string>("(None)", null);

        private SelectableOption<string> selectedSelectablePluginId;
        [PresentableProperty(
            "Plugin",
            Options = typeof(SelectablePluginOptionsProvider))]
        public SelectableOption<string> SelectedPluginId
        {
            get => selectedSelectablePluginId;
            // The change callback receives the option that was selected before, which
            // OnPluginIdChanged needs to undo a declined change.
            set => SetPropertyBackingField(
                ref selectedSelectablePluginId,
                value,
                oldSelectablePluginId => OnPluginIdChanged(oldSelectablePluginId));
        }

        private List<SelectableOption<string>> allSelectablePluginIds;

        [ImportMany]
        private IEnumerable<ICustomCanvasPluginViewModelFactory> customCanvasPluginViewModelFactories = null;

        private class SelectablePluginOptionsProvider
            : PresentableOptionsProviderBase<CustomCanvasVisualizerControlPanelSectionViewModel,
                SelectableOption<string>>
        {
            protected override IEnumerable<SelectableOption<string>> GetOptions()
            {
                // Supplies the Plugin selector with the list built in OnInitialized.
                return ViewModel.allSelectablePluginIds;
            }
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();

            allSelectablePluginIds = customCanvasPluginViewModelFactories
                .Select(f => new SelectableOption<string>(f.Caption, f.PluginProjectItemId))
                .ToList();

            // Index 0 keeps "(None)" first in the selector, ahead of the factory entries in import
            // order.
            allSelectablePluginIds.Insert(0, emptySelectablePluginId);

            // Written to the field directly, so preselecting the model's plugin does not run
            // OnPluginIdChanged and shows no prompt; a model id of null matches "(None)".
            selectedSelectablePluginId = allSelectablePluginIds.FirstOrDefault(p =>
                p.Value == Model.CustomCanvasPluginId);
        }

        protected override void OnCompositionCompleted()
        {
            base.OnCompositionCompleted();

            selectedSelectablePluginId = emptySelectablePluginId;
        }

        private async void OnPluginIdChanged(SelectableOption<string> oldSelectablePluginId)
        {
            // Only a plugin that is already set has canvas state to lose, so switching away from
            // no plugin skips the question.
            if (Model.CustomCanvasPluginId != null)
            {
                bool confirmation = await DialogServices.ShowYesNoMessageBox("Warning",
                    "Changing the plugin will discard the current state of the custom canvas! Continue?",
                    MessageBoxImage.Warning);

                if (!confirmation)
                {
                    // Puts the earlier option back under the SelectedPluginId name so the selector
                    // shows it again; the model is left unchanged.
                    SetPropertyBackingField(ref selectedSelectablePluginId, oldSelectablePluginId, nameof(SelectedPluginId));
                    return;
                }
            }

            // A confirmed "(None)" passes null, clearing the model's plugin.
            Model.SelectCustomCanvasPlugin(selectedSelectablePluginId.Value);
        }
    }
}
