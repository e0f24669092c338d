namespace Aldatro.Workbench.Framework.Model.Contracts
{
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// The saved user state of a project (the .nwp.userstate file).
    /// </summary>
    public class ProjectUserStateContract
    {
        /// <summary>
        /// One entry per item with saved state, matched by Id.
        /// </summary>
        public ProjectItemUserStateContract[] Items { get; set; }

        public JObject Content { get; set; }
    }
}
