/*
 * The analyzer project's view model. Its context menu gets a pinned "add" category holding an
 * "Add" submenu, with one "New <caption>" entry for each imported visualizer factory. Choosing an
 * entry opens CreateVisualizerDialogViewModel, prefilled with that factory's caption. Only a
 * confirmed dialog creates a project item, under the name that was entered.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Aldatro.Workbench.Analyzer.Model;
using Aldatro.Workbench.Framework.PresentationModel.Attributes;
using Aldatro.Workbench.Framework.PresentationModel.ViewModels;
using Aldatro.Workbench.Framework.PresentationModel.ViewModels.ContextMenu;

namespace Aldatro.Workbench.Analyzer.PresentationModel.ViewModels
{
    [Export, PartCreationPolicy(CreationPolicy.NonShared)]
    [ProjectId(AnalyzerProjectConstants.ProjectId)]
    [ProjectTitle("Analyzer")]
    public class AnalyzerProjectViewModel : ProjectViewModelBase<AnalyzerProject>
    {
        /// <summary>
        /// MEF fills this through ImportMany, replacing the null initializer, before the menu is
        /// populated.
        /// </summary>
        [ImportMany]
        private IEnumerable<IVisualizerProjectItemViewModelFactory> visualizerFactories = null;

        protected override void OnPopulateContextMenu(IContextMenuBuilder contextMenu)
        {
            contextMenu.ForCategory("add", ContextMenuCategoryArea.Pinned,
                addCategory => addCategory.AddMenuItem("Add", subMenu =>
                {
                    // The entries are rebuilt from the imported factories each time the menu is
                    // populated, in the order the import gives them.
                    foreach (var visualizer in visualizerFactories)
                    {
                        subMenu.AddMenuItem("New " + visualizer.Info.Caption, () => OnCreateVisualizer(visualizer));
                    }
                }));
            base.OnPopulateContextMenu(contextMenu);
        }

        /// <summary>
        /// This is async void because it runs as a menu action. The using disposes the dialog view
        /// model whether it is confirmed or cancelled.
        /// </summary>
        private async void OnCreateVisualizer(IVisualizerProjectItemViewModelFactory visualizer)
        {
            using (var dialogViewModel = ViewModelFactory.CreateViewModel<CreateVisualizerDialogViewModel>(vm => vm.Setup(visualizer)))
            {
                if (await DialogServices.ShowDialog(dialogViewModel))
                {
                    CreateVisualizer(visualizer, dialogViewModel.Name);
                }
            }
        }

        /// <summary>
        /// Creates the item with the given name and no dialog. The factory supplies only the
        /// project item type id.
        /// </summary>
        internal void CreateVisualizer(IVisualizerProjectItemViewModelFactory visualizer, string name)
        {
            CreateProjectItemAndViewModel(visualizer.ProjectItemTypeId, name);
        }
    }
}
