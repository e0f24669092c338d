/*
 * Base for device buffers that are written through a lock, copy, unlock cycle. Subclasses supply
 * Lock and Unlock over their own native buffer. The generic Write overloads turn a struct array
 * into bytes with VertexHelper, scale element offsets and counts by the struct size, and pass the
 * result to the byte-level Write. The shorter overloads set the source offset to zero and the
 * count to the array length.
 */
using System;
using SharpDX;
using SharpDX.Direct3D9;

namespace Aldatro.Common.Graphics
{
    public abstract class GraphicsDataBufferBase : GraphicsResource
    {
        protected GraphicsDataBufferBase(GraphicsDevice device, int sizeInBytes, int elementSize)
            : base(device)
        {
            this.SizeInBytes = sizeInBytes;
            this.ElementSize = elementSize;
        }

        public int SizeInBytes { get; private set; }
        public int ElementSize { get; private set; }

        /// <summary>
        /// Integer division: a 100-byte buffer with 12-byte elements reports 8 elements, and the
        /// 4-byte remainder is dropped.
        /// </summary>
        public int ElementCount
        {
            get
            {
                return SizeInBytes / ElementSize;
            }
        }

        /// <summary>
        /// Offsets and counts passed here are in bytes, not elements.
        /// </summary>
        protected abstract DataStream Lock(int offset, int count, LockFlags flags);
        protected abstract void Unlock();

        public void Write(byte[] sourceBuffer, int sourceOffset, int targetOffset, int count)
        {
            var data = this.Lock(targetOffset, count, LockFlags.None);
            // The finally block unlocks the native buffer even if the copy throws, so a failed
            // write does not leave the buffer locked.
            try
            {
                data.Write(sourceBuffer, sourceOffset, count);
            }
            finally
            {
                this.Unlock();
            }
        }

        public void Read<TValue>(TValue[] values, int targetOffset, int sourceOffset, int count)
            where TValue : struct
        {
            throw new Exception("Not implemented");
        }

        public void Write<TValue>(TValue[] values, int sourceOffset, int targetOffset, int count)
            where TValue : struct
        {
            // Element indices become byte positions. With a 12-byte struct, sourceOffset 0,
            // targetOffset 2 and count 3 copy 36 bytes into the buffer starting at byte 24.
            var sizeInBytes = VertexHelper.GetSizeInBytes<TValue>();
            var buffer = VertexHelper.ToByteArray(values);
            this.Write(buffer, sizeInBytes * sourceOffset, sizeInBytes * targetOffset, sizeInBytes * count);
        }

        public void Read<TValue>(TValue[] values, int sourceOffset, int count)
            where TValue : struct
        {
            this.Read(values, 0, sourceOffset, count);
        }

        public void Write<TValue>(TValue[] values, int targetOffset, int count)
            where TValue : struct
        {
            this.Write(values, 0, targetOffset, count);
        }

        public void Read<TValue>(TValue[] values, int sourceOffset)
            where TValue : struct
        {
            this.Read(values, sourceOffset, values.Length);
        }

        public void Write<TValue>(TValue[] values, int targetOffset)
            where TValue : struct
        {
            this.Write(values, targetOffset, values.Length);
        }

        public void Read<TValue>(TValue[] values)
            where TValue : struct
        {
            this.Read(values, 0);
        }

        public void Write<TValue>(TValue[] values)
            where TValue : struct
        {
            this.Write(values, 0);
        }

        /// <summary>
        /// Gives the same value as ElementCount.
        /// </summary>
        public int GetElementCount()
        {
            return SizeInBytes / ElementSize;
        }
    }
}
