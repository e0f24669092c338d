/*
 * Gives the byte size of each vertex component type: 4 per float, and 4 for a packed colour.
 * VertexDeclaration adds this to the last component's offset to get the vertex size. Unknown types
 * throw.
 */
using System;

namespace Aldatro.Common.Graphics
{
    public static class VertexComponentTypeExtensions
    {
        public static int GetSizeInBytes(this VertexComponentType self)
        {
            switch (self)
            {
                case VertexComponentType.Float:
                    return 4;
                case VertexComponentType.Vec2:
                    return 8;
                case VertexComponentType.Vec3:
                    return 12;
                case VertexComponentType.Vec4:
                    return 16;
                case VertexComponentType.Color:
                    return 4;
                default:
                    throw new Exception(string.Format("Unknown vertex component type: {0}", self));
            }
        }
    }
}
