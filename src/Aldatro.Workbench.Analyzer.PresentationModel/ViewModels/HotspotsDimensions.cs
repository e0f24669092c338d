namespace Aldatro.Workbench.Analyzer.PresentationModel.ViewModels
{
    using System;

    using Aldatro.Common;

    /// <summary>
    /// Dimensions of a hotspots layout.
    /// </summary>
    public class HotspotsDimensions : ObservableBase
    {
        private const float DefaultSpacing = 50;

        private const float DefaultMarginX = 20;

        private const float DefaultMarginY = 10;

        private const float DefaultRadius = 18;

        private const float DefaultLedSize = 24;

        /// <summary>
        /// This is about 0.7071. At zoom 1 the lane width is 50 × 0.7071 ≈ 35.36, and its half
        /// width is about 17.68.
        /// </summary>
        private static float LaneWidthFactor = 1.0f / (float)Math.Sqrt(2.0);

        private float zoom = 1;

        /// <summary>
        /// Gets or sets the zoom factor.
        /// </summary>
        public float Zoom
        {
            get
            {
                return this.zoom;
            }

            set
            {
                // Zoom is the only settable input, and OnChanged refreshes everything derived from
                // it.
                this.SetPropertyBackingField(ref this.zoom, value, this.OnChanged);
            }
        }

        /// <summary>
        /// Gets the current visual frame index, used to trigger actions if omitted.
        /// </summary>
        public int FrameIndex { get; private set; } = 1;

        /// <summary>
        /// Gets the spacing between hotspots.
        /// </summary>
        public float Spacing
        {
            get
            {
                return this.Zoom * DefaultSpacing;
            }
        }

        /// <summary>
        /// Gets the signal offset Y value.
        /// </summary>
        public float SignalOffsetY
        {
            get
            {
                // Follows the clamped LED size, so it stays at 12 or more when zoomed out.
                return LedRadius;
            }
        }

        /// <summary>
        /// Gets the signal offset X value.
        /// </summary>
        public float SignalOffsetX
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// Gets the margin in the X direction.
        /// </summary>
        public float MarginX
        {
            get
            {
                return this.Zoom * DefaultMarginX;
            }
        }

        /// <summary>
        /// Gets the margin in the Y direction.
        /// </summary>
        public float MarginY
        {
            get
            {
                return this.Zoom * DefaultMarginY;
            }
        }

        /// <summary>
        /// Gets the radius of a hotspot.
        /// </summary>
        public float Radius
        {
            get
            {
                return this.Zoom * DefaultRadius;
            }
        }

        /// <summary>
        /// Gets the size of a LED.
        /// </summary>
        public float LedSize
        {
            get
            {
                // LEDs grow with zoom but never shrink below 24: zoom 0.5 still gives 24, while
                // zoom 2 gives 48.
                return Math.Max(this.Zoom * DefaultLedSize, DefaultLedSize);
            }
        }

        /// <summary>
        /// Gets the sidewards width of a the diagonal lane between LEDs and hotspots.
        /// </summary>
        public float LaneWidth
        {
            get
            {
                return LaneWidthFactor * this.Spacing;
            }
        }

        /// <summary>
        /// Gets the half width of the lanes between LEDs and hotspots.
        /// </summary>
        public float LaneHalfWidth
        {
            get
            {
                return this.LaneWidth / 2.0f;
            }
        }

        /// <summary>
        /// Gets the radius of a LED.
        /// </summary>
        public float LedRadius
        {
            get
            {
                return this.LedSize / 2.0f;
            }
        }

        /// <summary>
        /// Gets the X value of the lane offset.
        /// </summary>
        public float LaneOffsetX
        {
            get
            {
                return -this.LaneWidth / 2.0f;
            }
        }

        /// <summary>
        /// Gets the Y value of the lane offset.
        /// </summary>
        public float LaneCenterY
        {
            get
            {
                // At zoom 1 this is 10 + 12 = 22.
                return this.MarginY + this.LedRadius;
            }
        }

        /// <summary>
        /// Gets the X offset of the text for hotspot values.
        /// </summary>
        public float TextOffsetX
        {
            get
            {
                return -this.LedRadius;
            }
        }

        /// <summary>
        /// Gets the Y offset of the text for hotspot values.
        /// </summary>
        public float TextOffsetY
        {
            get
            {
                return this.MarginY;
            }
        }

        /// <summary>
        /// Occurs whenever any of the dimensions have changed.
        /// </summary>
        public event EventHandler Changed;

        /// <summary>
        /// Computes the width required for displaying all hotspots.
        /// </summary>
        /// <param name="horizontalHotspotCount">The number of horizontal hotspots (i.e. in a row).</param>
        /// <returns>
        /// The width required for displaying all hotspots.
        /// </returns>
        public float ComputeRequiredWidth(int horizontalHotspotCount)
        {
            // Two outer margins plus one spacing between each pair of neighbours. At zoom 1 with
            // five hotspots, 2 × 20 + 50 × 4 = 240. A count of zero gives a negative width.
            return 2 * this.MarginX + this.Spacing * (horizontalHotspotCount - 1);
        }

        /// <summary>
        /// Computes the height required for displaying all hotspots.
        /// </summary>
        /// <param name="verticalHotspotCount">The number of vertical hotspots (i.e. in a row).</param>
        /// <returns>
        /// The height required for displaying all hotspots.
        /// </returns>
        public float ComputeRequiredHeight(int verticalHotspotCount)
        {
            // The LED size is added on top. At zoom 1 with three rows, 24 + 2 × 10 + 50 × 2 = 144.
            return this.LedSize + 2 * this.MarginY + this.Spacing * (verticalHotspotCount - 1);
        }

        private void OnChanged()
        {
            // Incremented before raising Changed, so handlers already see the new frame index.
            this.FrameIndex++;
            this.Changed.Raise(this);
            // Every dimension is derived from Zoom, so all properties are announced at once rather
            // than one by one.
            this.NotifyAllPropertiesChanged();
        }
    }
}
