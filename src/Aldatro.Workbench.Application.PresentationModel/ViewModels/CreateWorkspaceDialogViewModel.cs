/*
 * Collects the name, location and two creation flags for a new workspace, each shown through a
 * PresentableProperty attribute that sets its label, order and whether it is required. The class
 * is a MEF part with a non-shared policy, so each import gets a fresh dialog with the default
 * flags. Once MEF has filled the imports, the location is pre-filled from the application store
 * under Path.Combine of "dirs" and "workspace-directory"; that last part is also the Location
 * property's browsing key. A nested enabler reads the imported configuration to decide whether the
 * .gitignore option is shown.
 */
namespace Aldatro.Workbench.Application.PresentationModel.ViewModels
{
    using System.ComponentModel.Composition;
    using System.IO;
    using Aldatro.Common;
    using Aldatro.Common.PresentationModel.ViewModels;
    using Aldatro.Common.Storage;
    using Aldatro.Workbench.Framework.Model.Configuration;

    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class CreateWorkspaceDialogViewModel : DialogViewModelBase, IPartImportsSatisfiedNotification
    {
        private string name;
        private string location;

        /// <summary>
        /// Both flags start as true, so the dialog asks for a folder and a .gitignore file unless
        /// the user clears them or the enabler turns the .gitignore flag off.
        /// </summary>
        private bool shouldCreateFolder = true;
        private bool shouldCreateGitIgnore = true;

        /// <summary>
        /// Only the nested HideGitIgnoreOptionEnabler reads this field, through its ViewModel.
        /// </summary>
        [Import]
        private Configuration configuration;

        [Import]
        private IApplicationStoreServices applicationStoreServices;

        public CreateWorkspaceDialogViewModel()
            : base("Create Workspace")
        {
        }

        [PresentableProperty("Name", 1, "", IsRequired = true)]
        public string Name
        {
            get
            {
                return this.name;
            }

            set
            {
                this.SetPropertyBackingField(ref this.name, value);
            }
        }

        [PresentableProperty("Location", 2, "", IsRequired = true, Usage = PresentableUsage.Browsable, BrowsingKey = "workspace-directory")]
        public string Location
        {
            get
            {
                return this.location;
            }

            set
            {
                this.SetPropertyBackingField(ref this.location, value);
            }
        }

        [PresentableProperty("Create Folder", 3, "")]
        public bool ShouldCreateFolder
        {
            get
            {
                return this.shouldCreateFolder;
            }

            set
            {
                this.SetPropertyBackingField(ref this.shouldCreateFolder, value);
            }
        }

        [PresentableProperty("Create .gitignore File", 4, "", Description = "The .gitignore file is used to avoid that tempoarary files and user states are commit to the repository", VisibilityEnabler = typeof(HideGitIgnoreOptionEnabler))]
        public bool ShouldCreateGitIgnoreFile
        {
            get
            {
                return this.shouldCreateGitIgnore;
            }

            set
            {
                this.SetPropertyBackingField(ref this.shouldCreateGitIgnore, value);
            }
        }

        /// <summary>
        /// MEF calls this after the imports are set; the store service is still null inside the
        /// constructor, which is why the pre-fill happens here and not there.
        /// </summary>
        public void OnImportsSatisfied()
        {
            var storeKey = "workspace-directory";
            string lastDirectory = null;
            this.applicationStoreServices.TryGetValue<string>(out lastDirectory, Path.Combine("dirs", storeKey));
            // When the store has no value, location stays null and the required Location field
            // starts empty.
            if (lastDirectory != null)
            {
                // Writing the field directly skips SetPropertyBackingField, so this pre-fill
                // raises no change notification.
                this.location = lastDirectory;
            }
        }

        private class HideGitIgnoreOptionEnabler : PresentablePropertyVisibilityEnabler<CreateWorkspaceDialogViewModel>
        {
            public override bool IsVisible
            {
                get
                {
                    // The getter has a side effect: every visibility check while the option is
                    // hidden sets the flag to false, so the hidden option cannot keep its default
                    // of true.
                    if (this.ViewModel.configuration.HideGitIgnoreOption)
                    {
                        this.ViewModel.ShouldCreateGitIgnoreFile = false;
                    }
                    return !this.ViewModel.configuration.HideGitIgnoreOption;
                }
            }
        }
    }
}
