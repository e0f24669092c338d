// Stand-in for the real SharpDX.Direct3D9 library, which NuGet does not serve: only the members the program calls.
namespace SharpDX.Direct3D9
{
    public class VertexBuffer : LockableBuffer
    {
        /// <summary>
        /// Only the size is used, unlike SharpDX.
        /// </summary>
        public VertexBuffer(DeviceEx device, int sizeInBytes, Usage usage, VertexFormat format, Pool pool)
            : base(sizeInBytes)
        {
        }
    }
}
