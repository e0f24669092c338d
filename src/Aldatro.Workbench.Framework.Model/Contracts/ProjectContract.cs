namespace Aldatro.Workbench.Framework.Model.Contracts
{
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// The saved form of a project (the .nwp file).
    /// </summary>
    public class ProjectContract
    {
        public string TypeId { get; set; }

        public string Version { get; set; }

        public string Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// A flat list; nesting is expressed by each item's ParentId.
        /// </summary>
        public ProjectItemMetadataContract[] Items { get; set; }

        /// <summary>
        /// Kept as raw JSON so each project type can store its own shape.
        /// </summary>
        public JObject Content { get; set; }
    }
}
