/*
 * A device index buffer whose element size comes from its format: 2 bytes for Index16 and 4 bytes
 * for Index32. Lock and Unlock go to the native buffer for the base class's writes.
 */
using System;
using SharpDX.Direct3D9;

namespace Aldatro.Common.Graphics
{
    public class IndexBuffer : GraphicsDataBufferBase
    {
        /// <summary>
        /// The base constructor runs first, so an unknown format throws before any native buffer is
        /// allocated.
        /// </summary>
        internal IndexBuffer(GraphicsDevice device, int sizeInBytes, Format format)
            :base(device, sizeInBytes, GetElementSizeInBytes(format))
        {
            Format = format;
            // WriteOnly usage means the CPU fills this buffer and does not read it back. The last
            // argument is true only for Index16, which selects 16-bit indices.
            D3DIndexBuffer = new SharpDX.Direct3D9.IndexBuffer(Device.D3DDevice, sizeInBytes, Usage.WriteOnly, Device.DefaultPool, Format == Format.Index16);
        }

        private static int GetElementSizeInBytes(Format format)
        {
            switch (format)
            {
                case Format.Index16:
                    return 2;
                case Format.Index32:
                    return 4;
                default:
                    throw new Exception(string.Format("Unknown Index Format {0}", format));
            }
        }

        public SharpDX.Direct3D9.IndexBuffer D3DIndexBuffer { get; private set; }
        public Format Format { get; private set; }

        /// <summary>
        /// Releases the native buffer before the base cleanup runs.
        /// </summary>
        protected override void DisposeManaged()
        {
            this.D3DIndexBuffer.Dispose();
            base.DisposeManaged();
        }

        protected override SharpDX.DataStream Lock(int offset, int count, LockFlags flags)
        {
            return this.D3DIndexBuffer.Lock(offset, count, flags);
        }

        protected override void Unlock()
        {
            this.D3DIndexBuffer.Unlock();
        }
    }
}
