namespace Aldatro.Workbench.Framework.Model.Contracts
{
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// The saved form of a project item, kept in its project's contract.
    /// </summary>
    public class ProjectItemMetadataContract
    {
        public string TypeId { get; set; }

        public string Version { get; set; }

        public string Id { get; set; }

        /// <summary>
        /// Refers to the Id of another item in the same list.
        /// </summary>
        public string ParentId { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Raw JSON so each item type can store its own shape.
        /// </summary>
        public JObject Content { get; set; }
    }
}
