/*
 * Marks a project view model type with the id that ProjectViewModelServices.GetProjectId reads,
 * and it is required there.
 */
namespace Aldatro.Workbench.Framework.PresentationModel.Attributes
{
    using System;

    public class ProjectIdAttribute : Attribute
    {
        public ProjectIdAttribute(string toolId)
        {
            this.ToolId = toolId;
        }

        public string ToolId
        {
            get; set;
        }
    }
}
