/*
 * Builds a Direct3D 9 vertex declaration from a list of components, all on stream 0. It also
 * computes the total vertex size, which GraphicsDevice uses as the vertex buffer stride. Component
 * types and usages are mapped to Direct3D declaration types and usages, and the element list is
 * closed with the end marker the API requires.
 */
using System.Collections.Generic;
using SharpDX.Direct3D9;
using System.Linq;
using System;

namespace Aldatro.Common.Graphics
{
    public class VertexDeclaration : GraphicsResource
    {
        internal VertexDeclaration(GraphicsDevice device, IEnumerable<VertexComponent> components)
            : base(device)
        {
            // ToArray copies the input, so the input is enumerated once and later changes to it
            // have no effect here.
            this.Components = components.ToArray();
            // The size is the last component's offset plus its size, so components must be listed
            // in increasing offset order. For example, a Vec3 at 0 and a Vec2 at 12 give 12 + 8 =
            // 20 bytes. An empty list throws from Last().
            this.VertexSizeInBytes = Components.Last().Offset + Components.Last().ValueType.GetSizeInBytes();

            // Each offset is narrowed to short and each usage index to byte. Every element uses
            // stream 0 and the default declaration method.
            var d3dVertexElementList = Components.Select(component =>
                    new VertexElement(
                        0, 
                        (short)component.Offset, 
                        GetDeclarationType(component.ValueType), 
                        DeclarationMethod.Default,
                        GetDeclarationUsage(component.Usage),
                        (byte)component.UsageIndex))
                .ToList();
            // Direct3D reads elements until it reaches this terminator, so it must come last.
            d3dVertexElementList.Add(VertexElement.VertexDeclarationEnd);
            this.D3DVertexDeclaration = new global::SharpDX.Direct3D9.VertexDeclaration(Device.D3DDevice, d3dVertexElementList.ToArray());
        }

        public int VertexSizeInBytes { get; private set; }
        public IEnumerable<VertexComponent> Components { get; private set; }
        internal global::SharpDX.Direct3D9.VertexDeclaration D3DVertexDeclaration { get; private set; }

        /// <summary>
        /// Releases only the native declaration.
        /// </summary>
        protected override void DisposeManaged()
        {
            this.D3DVertexDeclaration.Dispose();
        }

        /// <summary>
        /// Matches GetSizeInBytes: Float1 to Float4 take 4 to 16 bytes, and Color is a 4-byte
        /// packed colour.
        /// </summary>
        private static DeclarationType GetDeclarationType(VertexComponentType vertexComponentType)
        {
            switch (vertexComponentType)
            {
                case VertexComponentType.Float:
                    return DeclarationType.Float1;
                case VertexComponentType.Vec2:
                    return DeclarationType.Float2;
                case VertexComponentType.Vec3:
                    return DeclarationType.Float3;
                case VertexComponentType.Vec4:
                    return DeclarationType.Float4;
                case VertexComponentType.Color:
                    return DeclarationType.Color;
                default:
                    throw new Exception(string.Format("Unknown vertex component type: {0}", vertexComponentType));
            }
        }

        /// <summary>
        /// Unmapped usages throw, so a VertexComponentUsage value can only be used if it has a case
        /// here.
        /// </summary>
        private static DeclarationUsage GetDeclarationUsage(VertexComponentUsage vertexComponentUsage)
        {
            switch(vertexComponentUsage)
            {
                case VertexComponentUsage.Position:
                    return DeclarationUsage.Position;
                case VertexComponentUsage.TexCoord:
                    return DeclarationUsage.TextureCoordinate;
                case VertexComponentUsage.Normal:
                    return DeclarationUsage.Normal;
                case VertexComponentUsage.Color:
                    return DeclarationUsage.Color;
                default:
                    throw new Exception(string.Format("Unknown vertex component usage: {0}", vertexComponentUsage));
            }
        }
    }
}
