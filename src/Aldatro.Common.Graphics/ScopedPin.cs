/*
 * Pins an object with a GCHandle so its address stays fixed inside a using block; Address is valid
 * only until Dispose frees the handle.
 */
using System;
using System.Runtime.InteropServices;

namespace Aldatro.Common.Graphics
{
    public struct ScopedPin : IDisposable
    {
        private GCHandle handle;

        public ScopedPin(object value)
        {
            handle = GCHandle.Alloc(value, GCHandleType.Pinned);
        }

        public IntPtr Address
        {
            get { return handle.AddrOfPinnedObject(); }
        }

        public void Dispose()
        {
            handle.Free();
        }
    }
}
