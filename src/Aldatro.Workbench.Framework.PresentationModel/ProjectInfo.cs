/*
 * Describes a project type by id, caption and small and large icon URIs.
 * ProjectViewModelFactoryBase builds one per factory from attributes on its view model type.
 */
namespace Aldatro.Workbench.Framework.PresentationModel
{
    using System;

    public class ProjectInfo
    {
        /// <summary>
        /// Values are stored exactly as given, with no null checks; the private setters are used
        /// only here.
        /// </summary>
        public ProjectInfo(string projectTypeId, string caption, Uri smallIconUri, Uri largeIconUri)
        {
            this.ProjectTypeId = projectTypeId;
            this.Caption = caption;
            this.SmallIconUri = smallIconUri;
            this.LargeIconUri = largeIconUri;
        }

        public string ProjectTypeId
        {
            get; private set;
        }

        public string Caption
        {
            get; private set;
        }

        public Uri SmallIconUri
        {
            get; private set;
        }

        public Uri LargeIconUri
        {
            get; private set;
        }
    }
}
