namespace Aldatro.Common.Graphics
{
    /// <summary>
    /// Member names double as field-name prefixes, so renaming one changes convention matching.
    /// </summary>
    public enum VertexComponentUsage
    {
        /// <summary>
        /// The name convention never yields None; only an attribute can set it.
        /// </summary>
        None,

        /// <summary>
        /// Position of vertex.
        /// </summary>
        Position,

        /// <summary>
        /// RGBA color diffuse.
        /// </summary>
        Color,

        /// <summary>
        /// Vertex Normal.
        /// </summary>
        Normal,

        /// <summary>
        /// Texture Coordinate
        /// </summary>
        TexCoord,
    }
}
