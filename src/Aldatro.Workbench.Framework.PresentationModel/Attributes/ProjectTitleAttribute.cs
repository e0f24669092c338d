/*
 * Gives a project view model type a display title; GetProjectTitle falls back to the project id
 * without it.
 */
namespace Aldatro.Workbench.Framework.PresentationModel.Attributes
{
    using System;

    public class ProjectTitleAttribute : Attribute
    {
        public ProjectTitleAttribute(string title)
        {
            this.Title = title;
        }

        public string Title
        {
            get; set;
        }
    }
}
