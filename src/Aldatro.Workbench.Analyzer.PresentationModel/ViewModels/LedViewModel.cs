/*
 * Positions one LED by its index along a row laid out by the shared hotspot dimensions, and holds
 * its forward and back highlighting flags. It listens to dimension changes for its whole lifetime
 * and re-announces the derived coordinates, because they are computed on every read rather than
 * stored.
 */
using System;
using Aldatro.Common.PresentationModel.ViewModels;

namespace Aldatro.Workbench.Analyzer.PresentationModel.ViewModels
{
    public class LedViewModel : ViewModelBase
    {
        public LedViewModel(HotspotsDimensions dimensions, int index)
        {
            Dimensions = dimensions;
            Dimensions.Changed += OnDimensionsChanged;
            Index = index;
        }

        protected override void DisposeManaged()
        {
            Dimensions.Changed -= OnDimensionsChanged;

            base.DisposeManaged();
        }

        public HotspotsDimensions Dimensions { get; set; }

        public int Index { get; set; }

        /// <summary>
        /// Index 3 with Spacing 20 and MarginX 10 gives X = 70.
        /// </summary>
        public float X => Index * Dimensions.Spacing + Dimensions.MarginX;

        public float Y => Dimensions.MarginY;

        /// <summary>
        /// The negative LED radius, e.g. -5 for a radius of 5.
        /// </summary>
        public float OffsetX => -Dimensions.LedRadius;

        public float LaneX => X + Dimensions.LaneOffsetX;

        public float LaneY => Y;

        private bool isForwardHighlightingEnabled;
        public bool IsForwardHighlightingEnabled
        {
            get => isForwardHighlightingEnabled;
            set => SetPropertyBackingField(ref isForwardHighlightingEnabled, value);
        }
        
        private bool isBackHighlightingEnabled;
        public bool IsBackHighlightingEnabled
        {
            get => isBackHighlightingEnabled;
            set => SetPropertyBackingField(ref isBackHighlightingEnabled, value);
        }

        private void OnDimensionsChanged(object sender, EventArgs e)
        {
            // These properties are computed on read, so the view only sees new dimensions once
            // these notices are raised.
            NotifyPropertyChanged(nameof(X));
            NotifyPropertyChanged(nameof(Y));
            NotifyPropertyChanged(nameof(LaneX));
            NotifyPropertyChanged(nameof(OffsetX));
        }
    }
}
