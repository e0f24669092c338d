/*
 * Document view model for a message generator item, created anew for each import. After the base
 * initialization it adds a single section, MessageGeneratorSectionViewModel, which does all the
 * message editing.
 */
using System.ComponentModel.Composition;
using Aldatro.Workbench.Framework.PresentationModel.ViewModels;
using Aldatro.Workbench.Helpers.Model;

namespace Aldatro.Workbench.Helpers.PresentationModel.ViewModels
{
    [Export, PartCreationPolicy(CreationPolicy.NonShared)]
    public class MessageGeneratorDocumentViewModel : SectionBasedWorkspaceNodeDocumentViewModelBase<MessageGeneratorProjectItem>
    {
        public MessageGeneratorDocumentViewModel()
            : base(null, null, null)
        {
        }


        protected override void OnInitialized()
        {
            base.OnInitialized();
            AddSectionViewModels(
                CreateSectionViewModel<MessageGeneratorSectionViewModel>()
            );
            
        }

       
    }
}
