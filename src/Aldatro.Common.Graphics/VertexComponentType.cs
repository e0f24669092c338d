/*
 * Kinds of values a vertex component can hold, mapped from field types by VertexHelper.
 */
namespace Aldatro.Common.Graphics
{
    public enum VertexComponentType
    {
        Float,
        Vec2,
        Vec3,
        Vec4,
        Color
    }
}
