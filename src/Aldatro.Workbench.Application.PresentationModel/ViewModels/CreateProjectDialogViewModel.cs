/*
 * Backs a dialog titled "Create Project" that collects a project name, a location and one of the
 * supplied project factories. Choosing a factory replaces the name with that factory's caption, so
 * a name typed earlier is overwritten on each new selection.
 */
using System.Collections.Generic;
using System.Linq;
using Aldatro.Common.PresentationModel.ViewModels;
using Aldatro.Workbench.Framework.PresentationModel;

namespace Aldatro.Workbench.Application.PresentationModel.ViewModels
{
    public class CreateProjectDialogViewModel : DialogViewModelBase
    {
        #region Constructors

        public CreateProjectDialogViewModel(IEnumerable<IProjectViewModelFactory> projectViewModelFactories) : base("Create Project")
        {
            // Copying to an array enumerates the sequence once, so the exposed list and the
            // initial selection see the same factories.
            this.projectViewModelFactories = projectViewModelFactories.ToArray();
            // Runs after the field initializer, so with at least one factory the name starts as
            // the first factory's caption; with none the selection is null and the name stays
            // "NewProject".
            SelectedProjectViewModelFactory = this.projectViewModelFactories.FirstOrDefault();
        }

        #endregion


        #region Observable Properties

        [PresentableProperty("Name", 1, "", IsRequired = true)]
        public string Name
        {
            get { return name; }
			set { SetPropertyBackingField(ref name, value, "Name"); }
        }

        [PresentableProperty("Location", 2, "", IsRequired = true, Usage = PresentableUsage.DirectoryPath)]
        public string Location
        {
            get { return location; }
			set { SetPropertyBackingField(ref location, value, "Location"); }
        }

        public IEnumerable<IProjectViewModelFactory> ProjectViewModelFactories { get { return projectViewModelFactories; } }

        public IProjectViewModelFactory SelectedProjectViewModelFactory
        {
            get { return selectedProjectViewModelFactory; }
            set
            {
                selectedProjectViewModelFactory = value;
                // A null selection leaves the current name unchanged.
                if (selectedProjectViewModelFactory != null)
                {
                    Name = selectedProjectViewModelFactory.Info.Caption;
                }
            }
        }

        #endregion


        #region Member Variables

        private string name = "NewProject";
        private string location;

        private readonly IProjectViewModelFactory[] projectViewModelFactories;
        private IProjectViewModelFactory selectedProjectViewModelFactory;

        #endregion
    }
}
