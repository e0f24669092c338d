/*
 * Renders a vertical bar for each registered SignalView over the GridCanvas, with a height
 * proportional to the signal's normalized value. Adding or removing a view, or a position change
 * reported by a view's model, sets IsDirty; the next UpdatePolygons then rebuilds all quads from
 * the views' layout positions, but only once every view is loaded. Otherwise each call only moves
 * corners 2 and 3 of each bar to match the current values, using the base y kept in each vertex's
 * Z.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using Aldatro.Common.Graphics.ViewModels;
using Aldatro.Common.PresentationModel.ViewModels;
using Aldatro.Workbench.Analyzer.PresentationModel.ViewModels;
using SharpDX;
using Aldatro.Workbench.Analyzer.Presentation.Views;

namespace Aldatro.Workbench.Analyzer.Presentation.ViewModels
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class SignalsRenderingViewModel : BasicD3DViewModelBase<SignalsRenderingViewModel.Vertex, object>
    {
        private Vertex[] vertices;
        private int[] indices;

        private List<SignalView> signalViews = new List<SignalView>();

        public GridCanvas GridCanvas { get; set; }

        /// <summary>
        /// False at construction; AddSignalView sets it, so the first rebuild follows the first
        /// added view.
        /// </summary>
        public bool IsDirty { get; set; }

        public struct Vertex
        {
            public Vector3 Position;
            public Color Color;
        }

        public void AddSignalView(SignalView signalView)
        {
            // Ignore re-additions
            if (signalViews.Contains(signalView))
            {
                // Returning before subscribing keeps the PositionChanged handler attached at most
                // once per view through this method.
                return;
            }

            IsDirty = true;

            signalViews.Add(signalView);

            signalView.ViewModel.PositionChanged += OnSignalPositionChanged;

            UpdateCommands();
        }

        public void RemoveSignalView(SignalView signalView)
        {
            // Marks the geometry dirty even if the view was not registered.
            IsDirty = true;

            signalViews.Remove(signalView);

            signalView.ViewModel.PositionChanged -= OnSignalPositionChanged;

            UpdateCommands();
        }

        protected override void OnRenderCustom()
        {
            ViewSize = new Vector2((float)GridCanvas.ActualWidth / 2, (float)GridCanvas.ActualHeight / 2);

            base.OnRenderCustom();
        }

        protected override void UpdatePolygons(ref Vertex[] vertices, ref bool verticesChanged,
            ref int[] indices, ref bool indicesChanged)
        {
            if (IsDirty)
            {
                // If any view is not yet loaded the rebuild fails, IsDirty stays set and the ref
                // arguments are left unchanged, so it is retried on the next call.
                if (!SetupSignalPolygons())
                {
                    return;
                }

                indices = this.indices;
                indicesChanged = true;
            }
            else
            {
                if (!UpdateSignalPolygons())
                {
                    return;
                }
            }

            vertices = this.vertices;
            verticesChanged = true;
        }

        protected override bool CanRender()
        {
            // Rendering happens only while at least one view is registered.
            return signalViews.Any();
        }

        private bool SetupSignalPolygons()
        {
            if (!signalViews.All(s => s.IsLoaded))
            {
                return false;
            }

            vertices = new Vertex[signalViews.Count * 4];
            indices = new int[signalViews.Count * 6];
            var vertexIndex = 0;
            var indiceIndex = 0;

            foreach (var signalView in signalViews)
            {
                var width = 0f;
                var height = 0f;
                var x = 0f;
                var y = 0f;

                if (signalView.IsLoaded)
                {
                    // Size scales with zoom; p is the view's top-left in GridCanvas coordinates,
                    // and y becomes its bottom edge.
                    width = (float)(signalView.ActualWidth * GridCanvas.Zoom);
                    height = (float)(signalView.ActualHeight * GridCanvas.Zoom);
                    var p = signalView.TransformToAncestor(GridCanvas).Transform(new System.Windows.Point(0, 0));

                    x = (float)p.X;
                    y = (float)p.Y + height;
                }

                var normalizedValue = (float)((SignalViewModel)signalView.DataContext).NormalizedSignalValue;

                // A negative height makes the bar rise from the bottom edge: a 20 by 100 view at
                // (30, 10), zoom 1 and value 0.4 gives x 30, y 110 and height -40, so corners 2
                // and 3 sit at y 70.
                height = height * -normalizedValue; // invert y axis

                // 0---1
                // | / |
                // 2---3

                indices[indiceIndex++] = vertexIndex + 0;
                indices[indiceIndex++] = vertexIndex + 3;
                indices[indiceIndex++] = vertexIndex + 2;

                indices[indiceIndex++] = vertexIndex + 0;
                indices[indiceIndex++] = vertexIndex + 1;
                indices[indiceIndex++] = vertexIndex + 3;

                // Z keeps the bottom-edge y for UpdateSignalPolygons; each corner gets its own
                // fixed color.
                vertices[vertexIndex++] = new Vertex { Position = new Vector3(x, y, y), Color = Color.FromBgra(0xFFFF4444) };
                vertices[vertexIndex++] = new Vertex { Position = new Vector3(x + width, y, y), Color = Color.FromBgra(0xFFFF0044) };
                vertices[vertexIndex++] = new Vertex { Position = new Vector3(x, y + height, y), Color = Color.FromBgra(0xFFFF8888) };
                vertices[vertexIndex++] = new Vertex { Position = new Vector3(x + width, y + height, y), Color = Color.FromBgra(0xFFFF8888) };
            }

            IsDirty = false;

            return true;
        }

        /// <summary>
        /// Relies on the vertex layout from the last rebuild: for each loaded view it skips corners
        /// 0 and 1 and sets corners 2 and 3 to Z plus the new height, leaving x and width
        /// unchanged.
        /// </summary>
        private bool UpdateSignalPolygons()
        {
            int vertexIndex = 0;
            foreach (var signalView in signalViews)
            {
                if (!signalView.IsLoaded)
                {
                    continue;
                }

                var height = (float)(signalView.ActualHeight * GridCanvas.Zoom);
                var normalizedValue = (float)((SignalViewModel)signalView.DataContext).NormalizedSignalValue;

                height = height * -normalizedValue; // invert y axis

                vertexIndex += 2;
                vertices[vertexIndex].Position.Y = vertices[vertexIndex].Position.Z + height;

                vertexIndex++;
                vertices[vertexIndex].Position.Y = vertices[vertexIndex].Position.Z + height;

                vertexIndex++;
            }

            return true;
        }

        private void OnSignalPositionChanged(object sender, System.EventArgs e)
        {
            IsDirty = true;
        }
    }
}
