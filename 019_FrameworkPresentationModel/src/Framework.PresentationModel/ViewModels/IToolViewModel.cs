namespace Aldatro.Workbench.Framework.PresentationModel.ViewModels
{
    using Aldatro.Common;
    using Aldatro.Common.PresentationModel.ViewModels;
    using Aldatro.Workbench.Framework.Model;

    public interface IToolViewModel : IDocumentViewModel, IViewModel, IDisposedNotification
    {
        void                        Initialize( string instanceId );
        ProjectId                   ProjectId { get; }
        void                        LoadRecent( ToolRecentItem recentItem );
    }
}
