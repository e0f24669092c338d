/*
 * The base of the visualizer items' factories. It wraps the caption and the large icon in a
 * ProjectItemInfo, and implements IVisualizerProjectItemViewModelFactory, the import through which
 * the analyzer project lists visualizers. Info.Caption names the Add menu entry and the dialog's
 * default name.
 */
using System;
using Aldatro.Workbench.Framework.Model;
using Aldatro.Workbench.Framework.PresentationModel;
using Aldatro.Workbench.Framework.PresentationModel.ViewModels;

namespace Aldatro.Workbench.Analyzer.PresentationModel.ViewModels
{
    public abstract class VisualizerProjectItemViewModelFactory<TProjectItemViewModel> : ProjectItemViewModelFactoryBase<TProjectItemViewModel>, IVisualizerProjectItemViewModelFactory
        where TProjectItemViewModel : class, IProjectItemViewModel<IProjectItem>
    {
        protected VisualizerProjectItemViewModelFactory(string projectItemTypeId, string caption, Uri largeIconUri)
            : base(projectItemTypeId, new ProjectItemInfo(caption, largeIconUri))
        {
        }
    }
}
