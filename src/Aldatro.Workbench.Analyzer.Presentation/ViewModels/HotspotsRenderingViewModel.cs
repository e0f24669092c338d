/*
 * Renders each hotspot of the section view model as a textured quad whose texture coordinates
 * rotate with the hotspot's normalized value. While IsDirty is set, initially and after every zoom
 * change, UpdatePolygons rebuilds the vertex and index arrays from hotspot positions and the
 * radius; on every call it then rewrites only the texture coordinates of the existing vertices. A
 * mask image loaded after composition serves as the texture, and rendering waits until the section
 * reports a valid signal layout and is open.
 */
using System;
using Aldatro.Common.Graphics.ViewModels;
using Aldatro.Workbench.Analyzer.PresentationModel.ViewModels;
using SharpDX;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Windows.Controls;

namespace Aldatro.Workbench.Analyzer.Presentation.ViewModels
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class HotspotsRenderingViewModel : BasicD3DViewModelBase<HotspotsRenderingViewModel.Vertex, object>
    {
        private Vertex[] vertices;
        private int[] indices;
        private const float textureOffsetFactor = 0.5f;

        public struct Vertex
        {
            public Vector3 Position;
            public Vector2 TexCoord;
            public Color Color;
        }

        #region Overrides of BasicD3DViewModelBase<Vertex>

        /// <summary>
        /// Composition called this part's <see cref="OnImportsSatisfied"/> method.
        /// Use this method for setup that depends on composition, but avoid <i>wiring up</i> events
        /// since they will not be automatically un-wired when this part is released. 
        /// In that case use <see cref="OnDeactivate"/> or <see cref="DisposeManaged"/> <b>or both</b>
        /// for releasing events.
        /// </summary>
        protected override void OnCompositionCompleted()
        {
            base.OnCompositionCompleted();

            var stream = System.Windows.Application.GetResourceStream(CreatePackUri("src/Aldatro.Workbench.Analyzer.Presentation/Assets/Images/EllipseMask.png")).Stream;

            Texture = Common.Graphics.Texture.FromStream(GraphicsDevice, stream);
        }
        
        #endregion

        /// <summary>
        /// Quad corners 0 to 3 centered on the origin over x from -0.5 to 0; after rotation and the
        /// +0.5 shift, a normalized value of 1 maps them to the texture's left half, (0,1),
        /// (0.5,1), (0,0), (0.5,0), and a value of 0 turns them by π to about (1,0), (0.5,0),
        /// (1,1), (0.5,1) on the right half.
        /// </summary>
        private static Vector2[] originalTexCoords = new[] {new Vector2(-textureOffsetFactor, textureOffsetFactor),
            new Vector2(0, textureOffsetFactor), new Vector2(-textureOffsetFactor, -textureOffsetFactor), new Vector2(0, -textureOffsetFactor)};

        public Canvas SignalCanvas { get; set; }

        public bool IsDirty { get; set; } = true;

        public HotspotsDimensions Dimensions
        {
            // Reads through SectionViewModel, so that property must be set first.
            get { return SectionViewModel.Dimensions; }
        }

        private AirVisualizerSectionViewModel sectionViewModel;

        public AirVisualizerSectionViewModel SectionViewModel
        {
            get { return sectionViewModel; }
            // Assigning a section subscribes to its layout and zoom events through the change
            // callback.
            set { SetPropertyBackingField(ref sectionViewModel, value, OnSectionViewModelChanged); }
        }

        protected override void DisposeManaged()
        {
            if (SectionViewModel != null)
            {
                SectionViewModel.ValidSignalsLayoutAvailable -= OnValidSignalsLayoutAvailable;
            }

            base.DisposeManaged();
        }

        protected override bool CanRender()
        {
            // Also requires SectionViewModel to be assigned before rendering.
            return SectionViewModel.HasValidSignalLayout && SectionViewModel.IsOpen;
        }

        protected override void OnRenderCustom()
        {
            // The view size is half the canvas's actual size, so an 800 by 600 canvas gives (400,
            // 300).
            ViewSize = new Vector2((float)SignalCanvas.ActualWidth / 2, (float)SignalCanvas.ActualHeight / 2);
            base.OnRenderCustom();
        }

        protected override void UpdatePolygons(ref Vertex[] vertices, ref bool verticesChanged,
            ref int[] indices, ref bool indicesChanged)
        {
            // Indices change only on a rebuild, while texture coordinates change on every call, so
            // vertices are handed back each time.
            if (IsDirty)
            {
                if (!SetupHotspotPolygons())
                {
                    return;
                }

                indices = this.indices;
                indicesChanged = true;
            }

            if (!UpdateHotspotPolygons())
            {
                return;
            }

            vertices = this.vertices;

            verticesChanged = true;
        }

        private void OnSectionViewModelChanged()
        {
            SectionViewModel.ValidSignalsLayoutAvailable += OnValidSignalsLayoutAvailable;
            // A zoom change invalidates the quad positions, so the next UpdatePolygons rebuilds
            // them.
            SectionViewModel.Model.ZoomChanged += (d, e) => IsDirty = true;
        }

        private void OnValidSignalsLayoutAvailable(object sender, System.EventArgs eventArgs)
        {
            UpdateCommands();
        }

        private bool SetupHotspotPolygons()
        {
            // Four corners and two triangles, six indices, per hotspot; both arrays are replaced
            // on each rebuild.
            vertices = new Vertex[SectionViewModel.HotspotViewModels.Count() * 4];
            indices = new int[SectionViewModel.HotspotViewModels.Count() * 6];
            var vertexIndex = 0;
            var indiceIndex = 0;

            foreach (var hotspot in SectionViewModel.HotspotViewModels)
            {
                // 0---1
                // | / |
                // 2---3

                indices[indiceIndex++] = vertexIndex + 0;
                indices[indiceIndex++] = vertexIndex + 3;
                indices[indiceIndex++] = vertexIndex + 2;

                indices[indiceIndex++] = vertexIndex + 0;
                indices[indiceIndex++] = vertexIndex + 1;
                indices[indiceIndex++] = vertexIndex + 3;

                // The quad is one radius wide and two tall, centered on the hotspot: at (100, 50)
                // with radius 10 it spans x 95 to 105 and y 40 to 60.
                float x = hotspot.X - Dimensions.Radius / 2;
                float y = hotspot.Y - Dimensions.Radius;
                float width = Dimensions.Radius;
                float height = Dimensions.Radius * 2;

                //position and texture depends on direction
                Color color = hotspot.Color;
                // For Pd1 the left edge moves to the right side and the width turns negative,
                // mirroring the quad and therefore its texture horizontally.
                if (hotspot.Direction == Common.Model.Channels.HotspotPdDirection.Pd1)
                {
                    x += width;
                    width = -width;
                }

                Color cornerColor = color;

                // Z repeats the quad's top y for each corner.
                vertices[vertexIndex++] = new Vertex { Position = new Vector3(x, y, y), TexCoord = originalTexCoords[0], Color = cornerColor};
                vertices[vertexIndex++] = new Vertex { Position = new Vector3(x + width, y, y), TexCoord = originalTexCoords[1], Color = color };
                vertices[vertexIndex++] = new Vertex { Position = new Vector3(x, y + height, y), TexCoord = originalTexCoords[2], Color = color };
                vertices[vertexIndex++] = new Vertex { Position = new Vector3(x + width, y + height, y), TexCoord = originalTexCoords[3], Color = color };
            }

            IsDirty = false;

            return true;
        }

        private bool UpdateHotspotPolygons()
        {
            int vertexIndex = 0;
            // Walks the hotspots in the same order as the rebuild and touches four vertices each,
            // so the hotspot count must match the last rebuild.
            foreach (var hotspot in SectionViewModel.HotspotViewModels)
            {
                // A normalized value of 1 gives no rotation, 0.5 a quarter turn and 0 a half turn.
                float invertedAngle = (float)((1 - hotspot.NormalizedValue) * Math.PI);
                var rotation = Quaternion.RotationAxis(new Vector3(0, 0, 1), invertedAngle);

                for (int i = 0; i < 4; i++)
                {
                    vertices[vertexIndex].TexCoord = Vector2.Transform(originalTexCoords[i], rotation) + new Vector2(textureOffsetFactor, textureOffsetFactor);
                    vertexIndex++;
                }
            }

            return true;
        }
    }
}
