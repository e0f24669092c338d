namespace Aldatro.Workbench.Framework.Model.Contracts
{
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// The saved user state of a project item, kept in its project's user state contract.
    /// </summary>
    public class ProjectItemUserStateContract
    {
        /// <summary>
        /// Matches the Id of an item in the project contract.
        /// </summary>
        public string Id { get; set; }

        public string Version { get; set; }

        public JObject Content { get; set; }
    }
}
