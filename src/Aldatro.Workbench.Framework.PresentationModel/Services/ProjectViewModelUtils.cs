/*
 * Reads project metadata from attributes on a project view model type. The id comes from
 * ProjectIdAttribute and is mandatory: GetProjectId, the title fallback and both icon methods
 * throw for a type without it. The title uses ProjectTitleAttribute when present and otherwise the
 * id. The icon URIs are built against the type's own assembly from <asset
 * root>/Images/<id>.small.png or .large.png. The asset root comes from ToolAssetRootAttribute, or
 * "Assets" when that attribute is absent.
 */
namespace Aldatro.Workbench.Framework.PresentationModel.Services
{
    using System;
    using System.IO;
    using Aldatro.Common.Utils;
    using Aldatro.Workbench.Framework.PresentationModel.Attributes;

    public static class ProjectViewModelServices
    {
        public static string GetProjectId(Type projectViewModelType)
        {
            ProjectIdAttribute projectId;
            if (projectViewModelType.TryGetAttribute(out projectId))
            {
                return projectId.ToolId;
            }

            // A plain Exception; ProjectViewModelFactoryBase lets it propagate out of its
            // constructor.
            throw new Exception("Project id not specified.");
        }

        public static string GetProjectTitle(Type projectViewModelType)
        {
            ProjectTitleAttribute projectTitle;
            if (projectViewModelType.TryGetAttribute(out projectTitle))
            {
                return projectTitle.Title;
            }

            // Without a title attribute the id doubles as the title, so this also throws when the
            // id attribute is missing.
            return GetProjectId(projectViewModelType);
        }

        public static Uri GetSmallIconUri(Type projectViewModelType)
        {
            // The id is looked up again here, so a missing id attribute throws even when a title
            // attribute exists.
            var projectId = GetProjectId(projectViewModelType);

            return GetIconUri(projectViewModelType, projectId + ".small.png");
        }

        public static Uri GetLargeIconUri(Type projectViewModelType)
        {
            var projectId = GetProjectId(projectViewModelType);

            return GetIconUri(projectViewModelType, projectId + ".large.png");
        }

        private static Uri GetIconUri(Type projectViewModelType, string iconName)
        {
            ToolAssetRootAttribute toolAssetRoot;
            var assetPath = projectViewModelType.TryGetAttribute(out toolAssetRoot)
                ? toolAssetRoot.AssetRootPath
                : "Assets";

            // Example: id "chart" with no asset root attribute gives Assets\Images\chart.small.png
            // on Windows, since Path.Combine inserts the platform separator.
            var iconUri = PackUriHelper.CreateUri(Path.Combine(assetPath, "Images", iconName), projectViewModelType.Assembly);

            return iconUri;
        }
    }
}
