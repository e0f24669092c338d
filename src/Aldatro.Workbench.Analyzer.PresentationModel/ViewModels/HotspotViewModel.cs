/*
 * Places one hotspot of a given direction at a canvas position derived from its logical grid
 * coordinates and the shared hotspot dimensions, and holds its latest raw reading. Setup stores
 * the inputs and subscribes to dimension changes so the position is recomputed whenever the layout
 * changes. It also creates a details view model captioned with the coordinates and direction, in
 * blue tones for Forward and red tones otherwise. The subscription is removed on disposal.
 */
using System;
using System.ComponentModel.Composition;
using Aldatro.Common.Model;
using Aldatro.Common.Model.Channels;
using Aldatro.Common.PresentationModel.ViewModels;
using SharpDX;

namespace Aldatro.Workbench.Analyzer.PresentationModel.ViewModels
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export]
    public class HotspotViewModel : HierarchicalViewModelBase<object>
    {
        public HotspotViewModel() : base(null, null)
        {
        }

        public void Setup(HotspotsDimensions dimensions, HotspotPdDirection direction, float logicalX, float logicalY, Color color)
        {
            Dimensions = dimensions;
            Direction = direction;
            LogicalX = logicalX;
            LogicalY = logicalY;
            Color = color;
            
            Dimensions.Changed += OnDimensionsChanged;

            DetailsViewModel = ViewModelFactory.CreateViewModel<SignalDetailsViewModel>();

            System.Windows.Media.Color deepColor, lightColor;
            if (direction == HotspotPdDirection.Forward)
            {
                deepColor = System.Windows.Media.Color.FromArgb(170, 0x00, 0x00, 0x88);
                lightColor = System.Windows.Media.Color.FromArgb(170, 0x00, 0x00, 0xFF);
            }
            else
            {
                deepColor = System.Windows.Media.Color.FromArgb(170, 0x88, 0x00, 0x00);
                lightColor = System.Windows.Media.Color.FromArgb(170, 0xFF, 0x00, 0x00);
            }

            DetailsViewModel.Setup($"{logicalX}:{logicalY} {direction}", SamplePrecision.TwelveBits, deepColor, lightColor);

            Update();
        }

        protected override void DisposeManaged()
        {
            Dimensions.Changed -= OnDimensionsChanged;

            base.DisposeManaged();
        }

        public SignalDetailsViewModel DetailsViewModel { get; private set; }

        public HotspotsDimensions Dimensions { get; private set; }

        public HotspotPdDirection Direction { get; private set; }

        public float LogicalX { get; private set; }

        public float LogicalY { get; private set; }

        public float X { get; private set; }

        public float Y { get; private set; }

        public Color Color { get; private set; }

        public ushort RawValue { get; set; }

        /// <summary>
        /// Divides the raw reading by 4096, so a RawValue of 2048 gives 0.5.
        /// </summary>
        public float NormalizedValue => RawValue / 4096.0f;

        private void Update()
        {
            // Forward hotspots sit half a radius right of their grid column and Backward ones half
            // a radius left: with MarginX 10, Spacing 20, LogicalX 2 and Radius 4, X is 52 forward
            // and 48 backward.
            float logicalXOffset = Dimensions.Radius / 2.0f;

            if (Direction == HotspotPdDirection.Backward)
            {
                logicalXOffset = -logicalXOffset;
            }

            X = Dimensions.MarginX + Dimensions.Spacing * LogicalX + logicalXOffset;
            // LogicalY + 1 shifts each row down by one spacing, so row 0 lies Spacing +
            // SignalOffsetY below MarginY.
            Y = Dimensions.MarginY + Dimensions.Spacing * (LogicalY + 1.0f) + Dimensions.SignalOffsetY;
        }

        private void OnDimensionsChanged(object sender, EventArgs e)
        {
            Update();
        }
    }
}
