// Stand-in for the real SharpDX.Direct3D9 library, which NuGet does not serve: only the members the program calls.
// It compiles no shader and draws nothing.
using System;

namespace SharpDX.Direct3D9
{
    public class Effect : IDisposable
    {
        public static Effect FromString(DeviceEx device, string sourceData, ShaderFlags flags)
        {
            return new Effect();
        }

        public string Technique { get; set; }

        public void Begin()
        {
        }

        public void End()
        {
        }

        public void BeginPass(int pass)
        {
        }

        public void EndPass()
        {
        }

        public void SetValue<T>(string parameter, T value)
        {
        }

        public void SetTexture(string parameter, Texture texture)
        {
        }

        public void Dispose()
        {
        }
    }
}
