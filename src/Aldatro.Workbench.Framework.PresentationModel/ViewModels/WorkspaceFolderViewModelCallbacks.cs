namespace Aldatro.Workbench.Framework.PresentationModel.ViewModels
{
    using System;

    /// <summary>
    ///     Callbacks for workspace folder view model.
    /// </summary>
    public class WorkspaceFolderViewModelCallbacks
    {
        /// <summary>
        ///     Gets or sets callback to invoke when create project command executes.
        /// </summary>
        public Action OnCreateProject { get; set; }

        /// <summary>
        ///     Gets or sets callback to invoke when add existing project command executes.
        /// </summary>
        public Action OnAddExistingProject { get; set; }

        /// <summary>
        ///     Gets or sets callback to invoke when create workspace folder command executes.
        /// </summary>
        public Action OnCreateWorkspaceFolder { get; set; }
    }
}
