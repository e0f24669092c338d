namespace Aldatro.Workbench.Framework.PresentationModel.ViewModels
{
    using System;

    /// <summary>
    ///     Callbacks for workspace view model.
    /// </summary>
    public class WorkspaceViewModelCallbacks : WorkspaceFolderViewModelCallbacks
    {
        /// <summary>
        ///     Gets or sets callback to invoke when close command executes.
        /// </summary>
        public Action OnClose { get; set; }
    }
}
