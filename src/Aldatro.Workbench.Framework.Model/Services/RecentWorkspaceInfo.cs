/*
 * Holds the id, name, file path and timestamp of one entry in the recent workspaces list.
 */
namespace Aldatro.Workbench.Framework.Model.Services
{
    using System;

    public class RecentWorkspaceInfo
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        public DateTime Timestamp { get; set; }
    }
}
