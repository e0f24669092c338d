// Stand-in for the real SharpDX.Direct3D9 library, which NuGet does not serve: only the members the program calls.
// It draws nothing: it keeps the render states and targets it is given and hands them back.
using System;
using System.Collections.Generic;

namespace SharpDX.Direct3D9
{
    /// <summary>
    /// Drawing calls here only record state: SetTransform, SetStreamSource, Clear, the scene calls,
    /// both draws and both Present overloads do nothing, so nothing is ever drawn or shown, unlike
    /// Direct3D 9.
    /// </summary>
    public class DeviceEx : IDisposable
    {
        private readonly Dictionary<RenderState, object> renderStates = new Dictionary<RenderState, object>();
        private readonly Dictionary<int, Surface> renderTargets = new Dictionary<int, Surface>();

        public DeviceEx(Direct3DEx direct3D, int adapter, DeviceType deviceType, IntPtr controlHandle, CreateFlags createFlags, PresentParameters presentParameters)
        {
            SetRenderTarget(0, new Surface(presentParameters.BackBufferWidth, presentParameters.BackBufferHeight, presentParameters.BackBufferFormat));
            if (presentParameters.EnableAutoDepthStencil)
            {
                DepthStencilSurface = new Surface(presentParameters.BackBufferWidth, presentParameters.BackBufferHeight, presentParameters.AutoDepthStencilFormat);
            }
        }

        public Surface DepthStencilSurface { get; set; }

        public Viewport Viewport { get; set; }

        public VertexDeclaration VertexDeclaration { get; set; }

        public IndexBuffer Indices { get; set; }

        public Surface GetRenderTarget(int index)
        {
            Surface surface;
            renderTargets.TryGetValue(index, out surface);
            return surface;
        }

        /// <summary>Setting the first target also sets the viewport to its size.</summary>
        public void SetRenderTarget(int index, Surface surface)
        {
            renderTargets[index] = surface;
            if (index == 0)
            {
                Viewport = new Viewport(0, 0, surface.Description.Width, surface.Description.Height);
            }
        }

        public T GetRenderState<T>(RenderState state)
        {
            object value;
            // A render state never set gives default(T) here, whereas Direct3D 9 reports each
            // state's own initial value, which for several states is not zero.
            return renderStates.TryGetValue(state, out value) ? (T)value : default(T);
        }

        public void SetRenderState<T>(RenderState state, T value)
        {
            renderStates[state] = value;
        }

        public void SetTransform(TransformState state, Matrix matrix)
        {
        }

        public void SetStreamSource(int stream, VertexBuffer streamData, int offsetInBytes, int stride)
        {
        }

        public void Clear(ClearFlags clearFlags, Color color, float zdepth, int stencil)
        {
        }

        public void BeginScene()
        {
        }

        public void EndScene()
        {
        }

        public void DrawPrimitives(PrimitiveType primitiveType, int startVertex, int primitiveCount)
        {
        }

        public void DrawIndexedPrimitive(PrimitiveType type, int baseVertexIndex, int minVertexIndex, int numVertices, int startIndex, int primCount)
        {
        }

        public void Present()
        {
        }

        public void Present(Rectangle sourceRectangle, Rectangle destinationRectangle, IntPtr windowOverride)
        {
        }

        public void Dispose()
        {
        }
    }
}
