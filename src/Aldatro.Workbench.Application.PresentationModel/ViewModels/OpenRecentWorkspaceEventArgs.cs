/*
 * Carries the recent workspace entry chosen on the dashboard to OpenRecentWorkspace listeners; it
 * is fixed when constructed.
 */
using Aldatro.Workbench.Framework.Model.Services;

namespace Aldatro.Workbench.Application.PresentationModel.ViewModels
{
    public class OpenRecentWorkspaceEventArgs : System.EventArgs
    {
        public OpenRecentWorkspaceEventArgs(RecentWorkspaceInfo recentWorkspaceInfo)
        {
            RecentWorkspaceInfo = recentWorkspaceInfo;
        }

        public RecentWorkspaceInfo RecentWorkspaceInfo { get; }
    }
}
