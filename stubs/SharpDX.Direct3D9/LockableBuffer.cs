// Stand-in for the real SharpDX.Direct3D9 library, which NuGet does not serve: only the members the program calls.
using System;
using System.Runtime.InteropServices;

namespace SharpDX.Direct3D9
{
    /// <summary>What vertex and index buffers share: their bytes, kept in memory, which Lock pins for writing.</summary>
    public abstract class LockableBuffer : IDisposable
    {
        private readonly byte[] bytes;
        private GCHandle pin;

        protected LockableBuffer(int sizeInBytes)
        {
            bytes = new byte[sizeInBytes];
        }

        /// <summary>
        /// Flags are ignored here; SharpDX passes them to Direct3D.
        /// </summary>
        public DataStream Lock(int offsetToLock, int sizeToLock, LockFlags flags)
        {
            if (sizeToLock == 0)
            {
                sizeToLock = bytes.Length - offsetToLock;
            }
            if (offsetToLock < 0 || sizeToLock < 0 || offsetToLock + sizeToLock > bytes.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(sizeToLock));
            }

            pin = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            return new DataStream(pin.AddrOfPinnedObject() + offsetToLock, sizeToLock, true, true);
        }

        public void Unlock()
        {
            pin.Free();
        }

        public void Dispose()
        {
        }
    }
}
