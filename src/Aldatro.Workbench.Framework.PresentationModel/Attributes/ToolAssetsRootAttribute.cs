/*
 * Sets the asset root folder for project icon URIs; without it GetIconUri uses "Assets".
 */
namespace Aldatro.Workbench.Framework.PresentationModel.Attributes
{
    using System;

    public class ToolAssetRootAttribute : Attribute
    {
        public ToolAssetRootAttribute(string assetRootPath)
        {
            this.AssetRootPath = assetRootPath;
        }

        public string AssetRootPath
        {
            get; set;
        }
    }
}
