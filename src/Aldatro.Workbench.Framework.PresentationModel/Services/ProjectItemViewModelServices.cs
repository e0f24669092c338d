/*
 * Routes creation of project item view models to the MEF-imported factory registered for each
 * project item type id. The constructor indexes every imported factory once by ProjectItemTypeId.
 * CreateProjectItemViewModel looks up the id and delegates to that factory. Both a missing factory
 * and a null result from the factory are logged and returned as null.
 */
namespace Aldatro.Workbench.Framework.PresentationModel.Services
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using Aldatro.Common.Logging;
    using Aldatro.Workbench.Framework.Model;
    using Aldatro.Workbench.Framework.PresentationModel.ViewModels;

    [Export(typeof(IProjectItemViewModelServices))]
    public class ProjectItemViewModelServices : IProjectItemViewModelServices, ILoggable
    {
        /// <summary>
        /// Keyed by ProjectItemTypeId with the default, case-sensitive string comparer.
        /// </summary>
        private readonly Dictionary<string, IProjectItemViewModelFactory> projectItemViewModelFactories;

        [ImportingConstructor]
        public ProjectItemViewModelServices([ImportMany] IEnumerable<IProjectItemViewModelFactory> projectItemViewModelFactories)
        {
            try
            {
                // ToDictionary throws if two factories share a type id or one reports a null id,
                // so composing this service fails.
                this.projectItemViewModelFactories = projectItemViewModelFactories.ToDictionary(p => p.ProjectItemTypeId);
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                // Rethrown with throw; so the original exception and stack trace reach the
                // composition container after logging.
                throw;
            }
        }

        public IProjectItemViewModel<IProjectItem> CreateProjectItemViewModel(string projectItemTypeId, IProjectItem model, IWorkspaceNodeViewModel parentViewModel)
        {
            IProjectItemViewModelFactory projectItemViewModelFactory;

            // An exact, case-sensitive key match is needed; a null projectItemTypeId makes
            // TryGetValue throw ArgumentNullException.
            if (!this.projectItemViewModelFactories.TryGetValue(projectItemTypeId, out projectItemViewModelFactory))
            {
                this.LogError("Unable to find project item view model factory for type id: \"{0}\"", projectItemTypeId);
                return null;
            }

            // The factory itself may return null when its plugin lacks the required internal
            // interface.
            var projectItemViewModel = projectItemViewModelFactory.CreateProjectItemViewModel(model, parentViewModel);

            if (projectItemViewModel == null)
            {
                this.LogError("The factory failed to produce a project item view model for type id: \"{0}\"", projectItemTypeId);
                return null;
            }

            return projectItemViewModel;
        }
    }
}
