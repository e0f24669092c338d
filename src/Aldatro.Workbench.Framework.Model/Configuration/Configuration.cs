using System.ComponentModel.Composition;

namespace Aldatro.Workbench.Framework.Model.Configuration
{
    /// <summary>
    /// The framework's options that the create-workspace dialog reads; the .gitignore option is shown unless hidden here.
    /// </summary>
    [Export]
    public class Configuration
    {
        /// <summary>
        /// Defaults to false, so the option is shown unless this is set.
        /// </summary>
        public bool HideGitIgnoreOption { get; set; }
    }
}
