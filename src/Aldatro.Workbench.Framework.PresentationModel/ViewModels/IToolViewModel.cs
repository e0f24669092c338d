/*
 * Describes a tool shown as a document view model. It is set up per instance by Initialize with an
 * instance id, tagged with a ProjectIdAttribute, and restored from a ToolRecentItem through
 * LoadRecent.
 */
namespace Aldatro.Workbench.Framework.PresentationModel.ViewModels
{
    using Aldatro.Common;
    using Aldatro.Common.PresentationModel.ViewModels;
    using Aldatro.Workbench.Framework.Model;
    using Aldatro.Workbench.Framework.PresentationModel.Attributes;

    public interface IToolViewModel : IDocumentViewModel, IViewModel, IDisposedNotification
    {
        void                        Initialize( string instanceId );
        ProjectIdAttribute          ProjectId { get; }
        void                        LoadRecent( ToolRecentItem recentItem );
    }
}
