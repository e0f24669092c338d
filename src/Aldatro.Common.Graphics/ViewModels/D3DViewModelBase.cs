/*
 * Base view model for Direct3D views. MEF imports the GraphicsDevice, and OnInitialize runs only
 * after composition completes, so subclasses can use the device there. RenderCommand calls
 * OnRender, which clears color, depth and stencil to the Clear properties and then wraps
 * OnRenderCustom in BeginRender and EndRender. CanRender, which returns true by default, gates the
 * command.
 */
using System.ComponentModel.Composition;
using System.Windows.Input;
using Aldatro.Common.PresentationModel.ViewModels;
using SharpDX;
using SharpDX.Direct3D9;
using SharpDX.Mathematics.Interop;

namespace Aldatro.Common.Graphics.ViewModels
{
    public abstract class D3DViewModelBase<TModel> : ComposableViewModelBase<TModel>
    {
        [Import]
        private GraphicsDevice graphicsDevice;

        protected D3DViewModelBase() 
            : base(default(TModel))
        {
            RenderCommand = CreateCommand(OnRender, CanRender);
        }

        public GraphicsDevice GraphicsDevice
        {
            get { return graphicsDevice; }
        }

        public ICommand RenderCommand { get; }

        public Color ClearColor { get; set; }

        /// <summary>
        /// Defaults to 0 unless set; this is the value the depth buffer is cleared to each frame.
        /// </summary>
        public float ClearDepth { get; set; }

        public int ClearStencil { get; set; }

        protected virtual void OnInitialize()
        {
        }

        protected virtual void OnRender()
        {
            GraphicsDevice.Clear(ClearFlags.Target | ClearFlags.ZBuffer | ClearFlags.Stencil, ClearColor, ClearDepth, ClearStencil);
            GraphicsDevice.BeginRender();

            OnRenderCustom();

            GraphicsDevice.EndRender();
        }

        protected virtual void OnRenderCustom()
        {
        }

        protected virtual bool CanRender()
        {
            return true;
        }

        protected override void OnCompositionCompleted()
        {
            base.OnCompositionCompleted();

            OnInitialize();
        }
    }
}
