namespace Aldatro.Workbench.Analyzer.PresentationModel.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Input;

    using Aldatro.Common;
    using Aldatro.Common.Model;
    using Aldatro.Common.Model.Channels;
    using Aldatro.Common.Model.Enums;
    using Aldatro.Workbench.Analyzer.Model.ProjectItems;
    using Aldatro.Workbench.Analyzer.PresentationModel.ViewModels.Documents;
    using Aldatro.Workbench.Framework.PresentationModel.ViewModels;

    /// <summary>
    /// View-model for the visualizer content of a <see cref="TrackingVisualizerDocumentViewModel"/> document.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class AirVisualizerSectionViewModel : VisualizerSectionViewModelBase<AirVisualizerProjectItem>
    {
        /// <summary>
        /// Incremented by every OnData call. After its delay, a refresh compares its own number
        /// with this field to tell whether newer data arrived while it waited.
        /// </summary>
        private int updateSensorViewModelsIndex;

        /// <summary>
        /// Time of the last textual refresh. It starts at DateTime.MinValue, so the first refresh
        /// is never held back.
        /// </summary>
        private DateTime lastUpdateSensorViewModelsTimestamp;

        private bool isDetailsBarOpen;

        /// <summary>
        /// Indexed by signal index from the format descriptor. Slots with no hotspot stay null, so
        /// every reader filters or skips nulls. It starts empty, so data arriving before a layout
        /// updates nothing.
        /// </summary>
        private HotspotViewModel[] hotspotViewModels = new HotspotViewModel[0];

        private LedViewModel[] ledViewModels = new LedViewModel[0];

        private HotspotSensorViewModel[] hotspotSensorViewModels = new HotspotSensorViewModel[0];

        /// <summary>
        /// Initializes a new instance of the <see cref="AirVisualizerSectionViewModel" /> class.
        /// </summary>
        public AirVisualizerSectionViewModel()
            : base("Air")
        {
            this.AutoFitCommand = DelegateCommand.Create(this.OnAutoFit);
            this.ResetZoomCommand = DelegateCommand.Create(this.OnResetZoom);
            this.ResetPanningCommand = DelegateCommand.Create(this.OnResetPanning);
            this.ClearAllTextualValuesCommand = DelegateCommand.Create(this.OnClearAllTextualValues);
            this.ResetAllCommand = DelegateCommand.Create(this.OnResetAll);
            this.CollapseAllCommand = DelegateCommand.Create(this.OnCollapseAll);
        }

        /// <summary>
        /// Occurs when a valid signal layout has been set up.
        /// </summary>
        public event EventHandler ValidSignalsLayoutAvailable;

        /// <summary>
        /// Gets the command that pans the image and sets the zoom factor so that the image fits within the panning view.
        /// </summary>
        public ICommand AutoFitCommand { get; private set; }

        /// <summary>
        /// Gets the command that resets the zoom value to 1.
        /// </summary>
        public ICommand ResetZoomCommand { get; private set; }

        /// <summary>
        /// Gets the command that rests the offsets used for panning to zero.
        /// </summary>
        public ICommand ResetPanningCommand { get; private set; }

        /// <summary>
        /// Gets the command that disables the textual values display on all LEDs.
        /// </summary>
        public ICommand ClearAllTextualValuesCommand { get; private set; }

        /// <summary>
        /// Gets the command that resets all historical data and value ranges.
        /// </summary>
        public ICommand ResetAllCommand { get; private set; }

        /// <summary>
        /// Gets the command that collapses all detail panels.
        /// </summary>
        public ICommand CollapseAllCommand { get; private set; }

        /// <summary>
        /// Gets or sets object used for obtaining the size of the visualizer.
        /// </summary>
        public IAirVisualizerViewSizeServices ViewSizeServices { get; set; }

        /// <summary>
        /// Gets a value indicating whether the details bar is open or not.
        /// </summary>
        public bool IsDetailsBarOpen
        {
            get
            {
                return this.isDetailsBarOpen;
            }

            private set
            {
                this.SetPropertyBackingField(ref this.isDetailsBarOpen, value);
            }
        }

        /// <summary>
        /// Gets the pan offset in the X direction.
        /// </summary>
        public double PanOffsetX
        {
            get { return this.Model.PanOffsetX; }
        }

        /// <summary>
        /// Gets the pan offset in the Y direction.
        /// </summary>
        public double PanOffsetY
        {
            get { return this.Model.PanOffsetY; }
        }

        /// <summary>
        /// Gets the minimal width required for displaying all hotspots. Should be updated when a new data format descriptor is passed in.
        /// </summary>
        public float RequiredWidth
        {
            get
            {
                return 7000;
            }
        }

        /// <summary>
        /// Gets the minimal height required for displaying all hotspots. Should be updated when a new data format descriptor is passed in.
        /// </summary>
        public float RequiredHeight
        {
            get
            {
                return 1500;
            }
        }

        /// <summary>
        /// Gets the number of signals in the horizontal lane of hotspots.
        /// </summary>
        public int HorizontalHotspotCount { get; private set; }

        /// <summary>
        /// Gets the number of signals in the vertical lane of hotspots.
        /// </summary>
        public int VerticalHotspotCount { get; private set; }

        /// <summary>
        /// Gets the hotspots.
        /// </summary>
        public IEnumerable<HotspotViewModel> HotspotViewModels
        {
            get
            {
                // Leaves out the null holes of the sparse signal-index array.
                return this.hotspotViewModels.Where(h => h != null);
            }
        }

        /// <summary>
        /// Gets the view-models of all detail panels.
        /// </summary>
        public IEnumerable<SignalDetailsViewModel> DetailViewModels
        {
            get
            {
                // Ordered by caption, so the details bar lists panels independently of their
                // signal index.
                return this.HotspotViewModels
                           .Select(h => h.DetailsViewModel)
                           .OrderBy(d => d.Caption);
            }
        }

        /// <summary>
        /// Gets the view-models of all LED views.
        /// </summary>
        public IEnumerable<LedViewModel> LedsViewModels
        {
            get
            {
                return this.ledViewModels;
            }
        }

        /// <summary>
        /// Gets the view-models of all hotspot sensors views.
        /// </summary>
        public IEnumerable<HotspotSensorViewModel> HotspotSensorViewModels
        {
            get
            {
                return this.hotspotSensorViewModels;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the version of LED and hotspot arrangement fits the analyzer's constraint (i.e. it has at least one row of each of
        /// two orthogonal rows, and strictly only those two) for being included in hotspots (e.g. for tracking etc.).
        /// True after a valid arrangement arrives, which must not change thereafter.
        /// </summary>
        public bool HasValidSignalLayout { get; private set; }

        /// <summary>
        /// Gets the dimensions object being used for visualization layout.
        /// </summary>
        public HotspotsDimensions Dimensions { get; } = new HotspotsDimensions();

        /// <summary>
        /// Pans the image.
        /// </summary>
        /// <param name="x">The amount, in pixels, to pan in the X direction.</param>
        /// <param name="y">The amount, in pixels, to pan in the Y direction.</param>
        public void Pan(float x, float y)
        {
            // Offsets accumulate on the model. The bound PanOffsetX and PanOffsetY are refreshed
            // through the model's change events.
            this.Model.PanOffsetX += x;
            this.Model.PanOffsetY += y;
        }

        /// <summary>
        /// Called when view-model is subscribed to the project item.
        /// </summary>
        protected override void OnSubscribeToModel()
        {
            base.OnSubscribeToModel();
            // Takes the zoom current at subscription; from then on OnZoomChanged keeps Dimensions
            // in step.
            this.Dimensions.Zoom = (float)this.Model.Zoom;
            this.Model.ZoomChanged += this.OnZoomChanged;
            this.Model.PanOffsetXChanged += this.OnPanOffsetXChanged;
            this.Model.PanOffsetYChanged += this.OnPanOffsetYChanged;
        }

        /// <summary>
        /// Called when view-model is unsubscribed from the project item.
        /// </summary>
        protected override void OnUnsubscribeFromModel()
        {
            // Mirror of OnSubscribeToModel: the handlers are detached first, then the base
            // unsubscribes.
            this.Model.ZoomChanged -= this.OnZoomChanged;
            this.Model.PanOffsetXChanged -= this.OnPanOffsetXChanged;
            this.Model.PanOffsetYChanged -= this.OnPanOffsetYChanged;
            base.OnUnsubscribeFromModel();
        }

        /// <summary>
        /// Called when we've received valid data, to be overridden by derivates to provide further handling of data.
        /// </summary>
        /// <param name="data">The data to be handled.</param>
        protected override void OnData(IChannelData data)
        {
            // The handler writes bound view-model properties, so the whole of it is marshalled to
            // the UI thread.
            this.InvokeOnUIThread(async () =>
            {
                // Only 16-bit hotspot samples are handled; any other channel data is ignored.
                var hotspotsSignalData = data as IHotspotsSignalData<ushort>;
                if (hotspotsSignalData == null)
                {
                    return;
                }

                // Sample i belongs to signal index i. Samples beyond the array, or at an index
                // without a hotspot, are dropped.
                for (var i = 0; i < hotspotsSignalData.Samples.Length; i++)
                {
                    var hotspotViewModel = i < this.hotspotViewModels.Length ? this.hotspotViewModels[i] : null;
                    if (hotspotViewModel == null)
                    {
                        continue;
                    }

                    hotspotViewModel.RawValue = hotspotsSignalData.Samples[i];
                    // Each raw value is also appended to the detail panel's history.
                    hotspotViewModel.DetailsViewModel.AddSignalValue(hotspotViewModel.RawValue);
                }

                // Throttles textual refreshes. Each call waits 200 ms, then refreshes only if no
                // newer call has started or at least 200 ms have passed since the last refresh.
                // Example: with data every 50 ms, refreshes happen about every 200 ms. When a
                // burst stops, the last call still refreshes 200 ms after the final sample.
                var delay = TimeSpan.FromMilliseconds(200);
                var index = ++this.updateSensorViewModelsIndex;
                await Task.Delay(delay);

                var utcNow = DateTime.UtcNow;
                var interval = utcNow - this.lastUpdateSensorViewModelsTimestamp;
                if (index != this.updateSensorViewModelsIndex && interval < delay)
                {
                    return;
                }

                this.lastUpdateSensorViewModelsTimestamp = utcNow;
                foreach (var viewModel in this.hotspotSensorViewModels)
                {
                    viewModel.UpdateTextualValues();
                }
            });
        }

        /// <summary>
        /// Called immediately before <see cref="VisualizerSectionViewModelBase{TModel}.SetupVisualization"/> is called.
        /// </summary>
        protected override void OnSetupVisualization()
        {
            base.OnSetupVisualization();
            // The layout is rebuilt both here and on every descriptor change; each rebuild
            // disposes the previous hotspot view-models.
            this.RebuildVisualization();
        }

        /// <summary>
        /// Occurs after <see cref="VisualizerSectionViewModelBase{TModel}.DataFormatDescriptor"/> has been set to a new value.
        /// Same as listening to the <see cref="VisualizerSectionViewModelBase{TModel}.DataFormatDescriptorChanged"/> event,
        /// but for derived classes.
        /// </summary>
        protected override void OnDataFormatDescriptorChanged()
        {
            base.OnDataFormatDescriptorChanged();
            this.RebuildVisualization();
        }

        private void OnCollapseAll()
        {
            foreach (var viewModel in this.DetailViewModels.Where(dvm => dvm.IsExpanded))
            {
                viewModel.IsExpanded = false;
            }
        }

        private void OnResetAll()
        {
            foreach (var viewModel in this.DetailViewModels)
            {
                viewModel.Reset();
            }
        }

        /// <summary>
        /// Replaces the hotspot, LED and sensor view-models from the current descriptor. Without a
        /// HotspotsSignalsFormatDescriptor only the hotspots are emptied, and the earlier LED and
        /// sensor view-models stay as they are.
        /// </summary>
        private void RebuildVisualization()
        {
            this.InvokeOnUIThread(() =>
            {
                try
                {
                    if (this.hotspotViewModels != null)
                    {
                        foreach (var hotspotViewModel in this.HotspotViewModels)
                        {
                            // Unhooked before disposal, so the old panels no longer affect
                            // IsDetailsBarOpen.
                            hotspotViewModel.DetailsViewModel.Toggled -= this.OnDetailsToggled;
                            hotspotViewModel.Dispose();
                        }
                    }

                    // Reset before anything can return or throw, so the array never keeps disposed
                    // view-models.
                    this.hotspotViewModels = new HotspotViewModel[0];
                    var formatDescriptor = this.DataFormatDescriptor as HotspotsSignalsFormatDescriptor;
                    if (formatDescriptor == null)
                    {
                        return;
                    }

                    // The hotspot counts are read by OnAutoFit to compute the required size.
                    this.HorizontalHotspotCount = formatDescriptor.Width;
                    this.VerticalHotspotCount = formatDescriptor.Height;

                    // The array size is the highest signal index in either direction, whatever the
                    // direction flags say. Example: forward indices 0–5 and back indices 6–11 give
                    // 12 slots. An empty descriptor list makes Max throw, and the array is left
                    // empty.
                    var maxSensorIndex = formatDescriptor.HotspotDescriptors.Max(h => Math.Max(h.SignalIndexBack, h.SignalIndexForward));
                    this.hotspotViewModels = new HotspotViewModel[maxSensorIndex + 1];
                    Action<HotspotDescriptor, HotspotPdDirection, SharpDX.Color> createSignalViewModel = (hotspot, direction, color) =>
                    {
                        var dataIndex = 0;
                        switch (direction)
                        {
                            case HotspotPdDirection.Forward:
                                dataIndex = hotspot.SignalIndexForward;
                                break;
                            case HotspotPdDirection.Back:
                                dataIndex = hotspot.SignalIndexBack;
                                break;
                        }

                        var viewModel = this.ViewModelFactory.CreateViewModel<HotspotViewModel>();
                        viewModel.Setup(this.Dimensions, direction, (float)hotspot.X, (float)hotspot.Y, color);
                        viewModel.DetailsViewModel.Toggled += this.OnDetailsToggled;
                        this.hotspotViewModels[dataIndex] = viewModel;
                    };

                    foreach (var hotspot in formatDescriptor.HotspotDescriptors)
                    {
                        // A hotspot flagged for both directions gets two view-models: red for
                        // forward and blue for back, each in its own slot.
                        if (hotspot.PdDirection.HasFlag(HotspotPdDirection.Forward))
                        {
                            createSignalViewModel(hotspot, HotspotPdDirection.Forward, SharpDX.Color.Red);
                        }

                        if (hotspot.PdDirection.HasFlag(HotspotPdDirection.Back))
                        {
                            createSignalViewModel(hotspot, HotspotPdDirection.Back, SharpDX.Color.Blue);
                        }
                    }

                    // LEDs are built before sensors, because the sensors look up the LED and
                    // hotspot view-models just created.
                    this.SetupLedViewModels(formatDescriptor);
                    this.SetupHotspotSensorViewModels(formatDescriptor);
                    // Set only after a complete build and never cleared here, in line with the
                    // rule that a valid layout stays valid.
                    this.HasValidSignalLayout = true;
                    this.ValidSignalsLayoutAvailable.Raise(this);
                }
                finally
                {
                    // Notified in finally, so bindings also see the emptied lists after an early
                    // return or an exception.
                    this.NotifyPropertyChanged(nameof(this.HotspotViewModels));
                    this.NotifyPropertyChanged(nameof(this.DetailViewModels));
                }
            });
        }

        private void OnDetailsToggled(object sender, EventArgs eventArgs)
        {
            // The bar stays open while any panel is open.
            this.IsDetailsBarOpen = this.HotspotViewModels.Any(h => h.DetailsViewModel.IsOpen);
        }

        /// <summary>
        /// One LED per horizontal position, from the descriptor's Width. The previous LEDs are
        /// disposed before the new array replaces them.
        /// </summary>
        private void SetupLedViewModels(HotspotsSignalsFormatDescriptor formatDescriptor)
        {
            var ledsViewModels = new List<LedViewModel>();
            if (this.ledViewModels != null)
            {
                foreach (var ledViewModel in this.ledViewModels)
                {
                    ledViewModel.Dispose();
                }
            }

            for (var i = 0; i < formatDescriptor.Width; i++)
            {
                ledsViewModels.Add(new LedViewModel(this.Dimensions, i));
            }

            this.ledViewModels = ledsViewModels.ToArray();
            this.NotifyPropertyChanged(nameof(this.LedsViewModels));
        }

        /// <summary>
        /// The new sensors are built before the old ones are disposed, then the arrays are swapped.
        /// LED and signal indices in the descriptor must fall within the arrays just built, or
        /// indexing throws.
        /// </summary>
        private void SetupHotspotSensorViewModels(HotspotsSignalsFormatDescriptor formatDescriptor)
        {
            var hotspotSensorViewModels = new List<HotspotSensorViewModel>();

            foreach (var hotspotDescriptor in formatDescriptor.HotspotDescriptors)
            {
                LedViewModel ledViewModelForward = null;
                LedViewModel ledViewModelBack = null;
                HotspotViewModel hotspotViewModelForward = null;
                HotspotViewModel hotspotViewModelBack = null;

                if (hotspotDescriptor.LedIndexForward.HasValue)
                {
                    ledViewModelForward = this.ledViewModels[hotspotDescriptor.LedIndexForward.Value];
                }

                if (hotspotDescriptor.LedIndexBack.HasValue)
                {
                    ledViewModelBack = this.ledViewModels[hotspotDescriptor.LedIndexBack.Value];
                }

                if (hotspotDescriptor.PdDirection.HasFlag(HotspotPdDirection.Forward))
                {
                    hotspotViewModelForward = this.hotspotViewModels[hotspotDescriptor.SignalIndexForward];
                }

                if (hotspotDescriptor.PdDirection.HasFlag(HotspotPdDirection.Back))
                {
                    hotspotViewModelBack = this.hotspotViewModels[hotspotDescriptor.SignalIndexBack];
                }

                var hotspotSensorViewModel = new HotspotSensorViewModel(
                    this.Model,
                    this.Dimensions,
                    hotspotDescriptor,
                    ledViewModelForward,
                    ledViewModelBack,
                    hotspotViewModelForward,
                    hotspotViewModelBack);

                hotspotSensorViewModels.Add(hotspotSensorViewModel);
            }

            if (this.hotspotSensorViewModels != null)
            {
                foreach (var hotspotSensorViewModel in this.hotspotSensorViewModels)
                {
                    hotspotSensorViewModel.Dispose();
                }
            }

            this.hotspotSensorViewModels = hotspotSensorViewModels.ToArray();
            this.NotifyPropertyChanged(nameof(this.HotspotSensorViewModels));
        }

        private void OnZoomChanged(object sender, EventArgs e)
        {
            this.Dimensions.Zoom = (float)this.Model.Zoom;
        }

        private void OnPanOffsetXChanged(object sender, EventArgs e)
        {
            this.NotifyPropertyChanged(nameof(this.PanOffsetX));
        }

        private void OnPanOffsetYChanged(object sender, EventArgs e)
        {
            this.NotifyPropertyChanged(nameof(this.PanOffsetY));
        }

        private void OnResetPanning()
        {
            this.Model.PanOffsetX = 0;
            this.Model.PanOffsetY = 0;
        }

        /// <summary>
        /// Uses a fresh HotspotsDimensions rather than Dimensions, whose Zoom follows the model.
        /// The smaller ratio wins so both directions fit. Example: required 2000×500 with 1000×400
        /// available gives min(0.5, 0.8) = 0.5.
        /// </summary>
        private void OnAutoFit()
        {
            var hotspotsDimensions = new HotspotsDimensions();
            var requiredWidth = hotspotsDimensions.ComputeRequiredWidth(this.HorizontalHotspotCount);
            var requiredHeight = hotspotsDimensions.ComputeRequiredHeight(this.VerticalHotspotCount);
            var availableSize = this.ViewSizeServices.GetAvailableSize();
            var horizontalZoom = availableSize.Width / requiredWidth;
            var verticalZoom = availableSize.Height / requiredHeight;

            this.Model.PanOffsetX = 0;
            this.Model.PanOffsetY = 0;
            this.Model.Zoom = Math.Min(horizontalZoom, verticalZoom);
        }

        private void OnResetZoom()
        {
            this.Model.Zoom = 1;
        }

        private void OnClearAllTextualValues()
        {
            this.Model.ClearHotspotsWithTextualValuesEnabled();
        }
    }
}
