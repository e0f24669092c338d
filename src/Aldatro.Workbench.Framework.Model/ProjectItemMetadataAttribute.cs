/*
 * Attribute holding a version string and a type id for a project item class, both set once in the
 * constructor.
 */
using System;

namespace Aldatro.Workbench.Framework.Model
{
    public class ProjectItemMetadataAttribute : Attribute
    {
        public ProjectItemMetadataAttribute(string version, string typeId)
        {
            this.Version = version;
            this.TypeId = typeId;
        }

        public string Version { get; private set; }

        public string TypeId { get; private set; }
    }
}
