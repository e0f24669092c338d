/*
 * Hosts Direct3D rendering inside a WPF control. On load it resolves the GraphicsDevice from the
 * container, wraps it in a D3DImageSource sized to the control, and subscribes to the per-frame
 * CompositionTarget.Rendering event. On each tick it locks the image, runs the bound RenderCommand
 * to draw, then marks the image dirty and unlocks it. In a terminal server session the live image
 * is not used as the background; a bitmap copy of each finished frame is shown instead. Unloading
 * unsubscribes and disposes the image source.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;
using Aldatro.Common.Graphics.Interop;
using Aldatro.Common.Presentation;
using Aldatro.Common.PresentationModel.ViewServices;

namespace Aldatro.Common.Graphics.Interop.Controls
{
    public class D3DImageControl : ContentControl
    {
        public static readonly DependencyProperty RenderCommandProperty = DependencyProperty.Register("RenderCommand", typeof(ICommand), typeof(D3DImageControl));

        private D3DImageSource d3dImageSource;

        public D3DImageControl()
        {
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        public ICommand RenderCommand
        {
            get { return (ICommand)GetValue(RenderCommandProperty); }
            set { SetValue(RenderCommandProperty, value); }
        }

        public GraphicsDevice GraphicsDevice { get; private set; }

        /// <summary>
        /// Truncates the layout width, so a width of 100.7 gives a 100-pixel back buffer.
        /// </summary>
        public int ActualBackbufferWidth
        {
            get { return (int)ActualWidth; }
        }

        public int ActualBackbufferHeight
        {
            get { return (int)ActualHeight; }
        }

        private void OnGraphicsDeviceChanged()
        {
            UpdateImageSource();
        }

        private void UpdateImageSource()
        {
            // Tearing down first disposes the old render target before a new one is created for
            // the current device and size.
            TeardownImageSource();
            SetupImageSource();
        }

        private void SetupImageSource()
        {
            if (GraphicsDevice == null) return;

            d3dImageSource = new D3DImageSource(GraphicsDevice, ActualBackbufferWidth, ActualBackbufferHeight);

            if (!SystemInformation.TerminalServerSession)
            {
                Background = new ImageBrush(d3dImageSource);
            }
        }

        private void TeardownImageSource()
        {
            if (d3dImageSource != null) d3dImageSource.Dispose();
            d3dImageSource = null;
        }

        private void BeginRender()
        {
            d3dImageSource.BeginRender();
        }

        private void EndRender()
        {
            d3dImageSource.EndRender();

            // Each such frame allocates a new bitmap and brush; the forced collection reclaims the
            // ones replaced on earlier frames.
            if (SystemInformation.TerminalServerSession)
            {
                Background = new ImageBrush(d3dImageSource.GetBitmap());
                GC.Collect();
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            GraphicsDevice = this.Find<IContainerServices>().Container.Resolve<GraphicsDevice>();

            SetupImageSource();

            CompositionTarget.Rendering += CompositionTargetOnRendering;
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing from the static Rendering event comes first, so no later tick renders
            // into the disposed source and the event no longer holds a reference to this control.
            CompositionTarget.Rendering -= CompositionTargetOnRendering;

            TeardownImageSource();
        }

        private void CompositionTargetOnRendering(object sender, EventArgs eventArgs)
        {
            if (d3dImageSource == null) return;
            if (RenderCommand == null) return;
            if (!RenderCommand.CanExecute(null)) return;

            BeginRender();
            RenderCommand.Execute(null);
            EndRender();
        }
    }
}
