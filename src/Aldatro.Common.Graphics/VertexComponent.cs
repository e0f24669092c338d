/*
 * An immutable description of one vertex attribute: its byte offset inside the vertex, its value
 * type, its semantic usage, and a usage index that tells apart several attributes with the same
 * usage. VertexDeclaration turns each one into a Direct3D vertex element.
 */
namespace Aldatro.Common.Graphics
{
    public struct VertexComponent
    {
        private int offset;
        private VertexComponentType valueType;
        private VertexComponentUsage usage;
        private int usageIndex;

        public VertexComponent(int offset, VertexComponentType valueType, VertexComponentUsage usage, int usageIndex)
        {
            this.offset = offset;
            this.valueType = valueType;
            this.usage = usage;
            this.usageIndex = usageIndex;
        }

        public int Offset { get { return offset; } }
        public VertexComponentType ValueType { get { return valueType; } }
        public VertexComponentUsage Usage { get { return usage; } }
        public int UsageIndex { get { return usageIndex; } }
    }
}
