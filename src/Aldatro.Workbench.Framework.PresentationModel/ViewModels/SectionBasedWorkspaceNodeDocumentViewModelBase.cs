/*
 * Base of a section-based document. Sections are created through the view-model factory with this
 * document as their parent and with the same model. A created section appears in SectionViewModels
 * only after it is passed to AddSectionViewModels.
 */
namespace Aldatro.Workbench.Framework.PresentationModel.ViewModels
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using Aldatro.Common.PresentationModel.ViewModels;

    /// <summary>
    ///     Base of the documents that a workspace node opens and that show the node's model in sections.
    /// </summary>
    public abstract class SectionBasedWorkspaceNodeDocumentViewModelBase<TModel> : DocumentViewModelBase<TModel>
        where TModel : class
    {
        /// <summary>
        /// Observable so that views update as sections are added. Nothing in this class removes a
        /// section.
        /// </summary>
        private readonly ObservableCollection<ISectionViewModel> sectionViewModels = new ObservableCollection<ISectionViewModel>();

        protected SectionBasedWorkspaceNodeDocumentViewModelBase(IWorkspaceNodeViewModel workspaceNodeViewModel = null, TModel model = null, string caption = null)
            : base(workspaceNodeViewModel, model, caption)
        {
        }

        public IEnumerable<ISectionViewModel> SectionViewModels
        {
            get { return this.sectionViewModels; }
        }

        protected void AddSectionViewModels(params ISectionViewModel[] sectionViewModels)
        {
            foreach (var sectionViewModel in sectionViewModels)
            {
                this.sectionViewModels.Add(sectionViewModel);
            }
        }

        protected TSectionViewModel CreateSectionViewModel<TSectionViewModel>()
            where TSectionViewModel : class, ISectionViewModel, IViewModelInitialization<TModel>
        {
            // The null caption lets a SectionViewModelBase keep the caption its constructor set,
            // because its Initialize falls back to that caption. The new section is not added
            // until AddSectionViewModels is called.
            return this.ViewModelFactory.CreateViewModel<TSectionViewModel, TModel>(this, this.Model, null);
        }
    }
}
