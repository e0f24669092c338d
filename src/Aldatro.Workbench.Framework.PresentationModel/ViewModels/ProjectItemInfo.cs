/*
 * Caption and large icon URI for a project item type, optionally passed to
 * ProjectItemViewModelFactoryBase and exposed as its Info.
 */
namespace Aldatro.Workbench.Framework.PresentationModel.ViewModels
{
    using System;

    public class ProjectItemInfo
    {
        public ProjectItemInfo(string caption, Uri largeIconUri)
        {
            this.Caption = caption;
            this.LargeIconUri = largeIconUri;
        }

        public Uri LargeIconUri
        {
            get; private set;
        }

        public string Caption
        {
            get; private set;
        }
    }
}
