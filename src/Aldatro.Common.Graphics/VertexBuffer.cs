/*
 * A device vertex buffer whose element size is the vertex stride. It carries the declaration that
 * describes its layout, and GraphicsDevice reads both Stride and the declaration when this buffer
 * is assigned to Vertices.
 */
using SharpDX.Direct3D9;

namespace Aldatro.Common.Graphics
{
    public class VertexBuffer : GraphicsDataBufferBase
    {
        internal VertexBuffer(GraphicsDevice device, int sizeInBytes, int stride, VertexDeclaration vertexDeclaration)
            :base(device, sizeInBytes, stride)
        {
            this.Stride = stride;
            // VertexFormat.None is used because the layout comes from the vertex declaration, not
            // from a fixed-function format code.
            this.D3DVertexBuffer = new SharpDX.Direct3D9.VertexBuffer(Device.D3DDevice, sizeInBytes, Usage.WriteOnly, VertexFormat.None, Device.DefaultPool);
            this.VertexDeclaration = vertexDeclaration;
        }

        public SharpDX.Direct3D9.VertexBuffer D3DVertexBuffer { get; private set; }
        public int Stride { get; private set; }
        public VertexDeclaration VertexDeclaration { get; private set; }

        /// <summary>
        /// Only the native buffer is released. The VertexDeclaration passed in is left alone.
        /// </summary>
        protected override void DisposeManaged()
        {
            this.D3DVertexBuffer.Dispose();
            base.DisposeManaged();
        }

        protected override SharpDX.DataStream Lock(int offset, int count, LockFlags flags)
        {
            return this.D3DVertexBuffer.Lock(offset, count, flags);
        }

        protected override void Unlock()
        {
            this.D3DVertexBuffer.Unlock();
        }
    }
}
