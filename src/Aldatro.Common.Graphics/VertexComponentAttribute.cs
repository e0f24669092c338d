/*
 * Overrides the usage and usage index that VertexHelper would otherwise derive from a field's
 * name.
 */
namespace Aldatro.Common.Graphics
{
    public class VertexComponentAttribute : System.Attribute
    {
        public VertexComponentUsage Usage { get; set; }

        public int UsageIndex { get; set; }
    }
}
