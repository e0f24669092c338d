// Stand-in for the real SharpDX.Direct3D9 library, which NuGet does not serve: only the members the program calls.
namespace SharpDX.Direct3D9
{
    public class IndexBuffer : LockableBuffer
    {
        public IndexBuffer(DeviceEx device, int sizeInBytes, Usage usage, Pool pool, bool sixteenBit)
            : base(sizeInBytes)
        {
        }
    }
}
