namespace Aldatro.Workbench.Analyzer.PresentationModel.ViewModels
{
    using System;
    using System.Threading.Tasks;
    using System.Windows.Input;

    using Aldatro.Common;
    using Aldatro.Common.Model;
    using Aldatro.Common.Model.Channels;
    using Aldatro.Common.Model.Enums;
    using Aldatro.Common.PresentationModel.ViewModels;
    using Aldatro.Workbench.Analyzer.Model.ProjectItems;

    /// <summary>
    /// View-model of a hotspot sensor, an LED pair with their corresponding hotspots.
    /// </summary>
    public class HotspotSensorViewModel : ViewModelBase<AirVisualizerProjectItem>
    {
        private bool isTextualValuesEnabled;

        /// <summary>
        /// Holds the textual-values state from before a burst of dimension changes. It is null when
        /// no burst is pending, so only the first change of a burst captures it.
        /// </summary>
        private bool? wasTextualValuesEnabled;

        private string textualValueForward;

        private string textualValueBack;

        /// <summary>
        /// Initializes a new instance of the <see cref="HotspotSensorViewModel"/> class.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <param name="dimensions">The hotspots dimensions object.</param>
        /// <param name="hotspotDescriptor">The hotspot descriptor.</param>
        /// <param name="ledViewModelForward">The view-model of the forward LED, or null if there is no forward LED.</param>
        /// <param name="ledViewModelBack">The view-model of the back LED, or null if there is no back LED.</param>
        /// <param name="hotspotViewModelForward">The view-model of the forward direction hotspot, or null if there is no forward direction hotspot.</param>
        /// <param name="hotspotViewModelBack">The view-model of the back direction hotspot, or null if there is no back direction hotspot.</param>
        public HotspotSensorViewModel(
            AirVisualizerProjectItem model,
            HotspotsDimensions dimensions,
            HotspotDescriptor hotspotDescriptor,
            LedViewModel ledViewModelForward,
            LedViewModel ledViewModelBack,
            HotspotViewModel hotspotViewModelForward,
            HotspotViewModel hotspotViewModelBack)
            : base(model)
        {
            this.Dimensions = dimensions;
            this.Dimensions.Changed += this.OnDimensionsChanged;
            this.HotspotDescriptor = hotspotDescriptor;
            this.LedViewModelForward = ledViewModelForward;
            this.LedViewModelBack = ledViewModelBack;
            this.HotspotViewModelForward = hotspotViewModelForward;
            this.HotspotViewModelBack = hotspotViewModelBack;

            // Highlighting is cross-paired: the forward LED goes with the back hotspot, and the
            // back LED goes with the forward hotspot. A hotspot is only touched when its paired
            // LED exists.
            this.EnableHighlightingCommand = DelegateCommand.Create(() =>
            {
                if (this.LedViewModelForward != null)
                {
                    this.LedViewModelForward.IsForwardHighlightingEnabled = true;

                    if (this.HotspotViewModelBack != null)
                    {
                        this.HotspotViewModelBack.DetailsViewModel.IsHighlighted = true;
                    }
                }

                if (this.LedViewModelBack != null)
                {
                    this.LedViewModelBack.IsBackHighlightingEnabled = true;

                    if (this.HotspotViewModelForward != null)
                    {
                        this.HotspotViewModelForward.DetailsViewModel.IsHighlighted = true;
                    }
                }
            });

            this.DisableHighlightingCommand = DelegateCommand.Create(() =>
            {
                if (this.LedViewModelForward != null)
                {
                    this.LedViewModelForward.IsForwardHighlightingEnabled = false;

                    if (this.HotspotViewModelBack != null)
                    {
                        this.HotspotViewModelBack.DetailsViewModel.IsHighlighted = false;
                    }
                }

                if (this.LedViewModelBack != null)
                {
                    this.LedViewModelBack.IsBackHighlightingEnabled = false;

                    if (this.HotspotViewModelForward != null)
                    {
                        this.HotspotViewModelForward.DetailsViewModel.IsHighlighted = false;
                    }
                }
            });

            // The state is read from the model using the forward and back LED indices as the key.
            // OnIsTextualValuesEnabledChanged writes back with the same key.
            this.isTextualValuesEnabled = this.Model.GetHotspotWithTextualValuesEnabled(this.HotspotDescriptor.LedIndexForward, this.HotspotDescriptor.LedIndexBack);

            // The backing field was assigned directly, so the change callback has not run. The
            // details panels are opened here instead, and nothing is written back to the model.
            if (this.isTextualValuesEnabled)
            {
                if (this.HotspotViewModelBack != null)
                {
                    this.HotspotViewModelBack.DetailsViewModel.IsOpen = this.isTextualValuesEnabled;
                }

                if (this.HotspotViewModelForward != null)
                {
                    this.HotspotViewModelForward.DetailsViewModel.IsOpen = this.isTextualValuesEnabled;
                }
            }

            this.Model.TextualValuesCleared += this.OnTextualValuesCleared;

            if (this.HotspotViewModelBack != null)
            {
                // Highlighting toggled from a hotspot's details panel flows back to its paired
                // LED, using the same cross-pairing as the commands.
                this.HotspotViewModelBack.DetailsViewModel.IsHighlightedChanged += this.OnIsBackHighlightedChanged;
            }

            if (this.HotspotViewModelForward != null)
            {
                this.HotspotViewModelForward.DetailsViewModel.IsHighlightedChanged += this.OnIsForwardHighlightedChanged;
            }
        }

        /// <summary>
        /// Subscribed only when HotspotViewModelBack is non-null. Mirrors that hotspot's highlight
        /// onto the forward LED.
        /// </summary>
        private void OnIsBackHighlightedChanged(object sender, EventArgs eventArgs)
        {
            this.LedViewModelForward.IsForwardHighlightingEnabled = this.HotspotViewModelBack.DetailsViewModel.IsHighlighted;
        }

        private void OnIsForwardHighlightedChanged(object sender, EventArgs eventArgs)
        {
            this.LedViewModelBack.IsBackHighlightingEnabled = this.HotspotViewModelForward.DetailsViewModel.IsHighlighted;
        }

        /// <summary>
        /// Gets or sets the hotspot descriptor.
        /// </summary>
        public HotspotDescriptor HotspotDescriptor { get; set; }

        /// <summary>
        /// Releases managed resources.
        /// </summary>
        protected override void DisposeManaged()
        {
            this.Model.TextualValuesCleared -= this.OnTextualValuesCleared;
            this.Dimensions.Changed -= this.OnDimensionsChanged;
            base.DisposeManaged();
        }

        /// <summary>
        /// Gets the hotspots dimensions object.
        /// </summary>
        public HotspotsDimensions Dimensions { get; }

        /// <summary>
        /// Gets the command that enables highlighting of the LED and the corresponding hotspot.
        /// </summary>
        public ICommand EnableHighlightingCommand { get; }

        /// <summary>
        /// Gets the command that disables highlighting of the LED and the corresponding hotspot.
        /// </summary>
        public ICommand DisableHighlightingCommand { get; }

        /// <summary>
        /// Gets or sets a value indicating whether values of the associated LED should be shown textually.
        /// </summary>
        public bool IsTextualValuesEnabled
        {
            get
            {
                return this.isTextualValuesEnabled;
            }

            set
            {
                this.SetPropertyBackingField(ref this.isTextualValuesEnabled, value, this.OnIsTextualValuesEnabledChanged);
            }
        }

        /// <summary>
        /// Gets the X coordinate.
        /// </summary>
        public float X
        {
            get
            {
                // Example: MarginX 10, Spacing 20, descriptor X 3 gives 10 + 20 * 3 = 70.
                return this.Dimensions.MarginX + this.Dimensions.Spacing * (float)this.HotspotDescriptor.X;
            }
        }

        /// <summary>
        /// Gets the Y coordinate.
        /// </summary>
        public float Y
        {
            get
            {
                // The row is offset by one and shifted by SignalOffsetY. Example: MarginY 10,
                // Spacing 20, descriptor Y 0, offset 5 gives 10 + 20 * 1 + 5 = 35.
                return this.Dimensions.MarginY + this.Dimensions.Spacing * ((float)this.HotspotDescriptor.Y + 1) + this.Dimensions.SignalOffsetY;
            }
        }

        /// <summary>
        /// Gets the width.
        /// </summary>
        public float Width
        {
            get
            {
                return this.Dimensions.Radius * 2f;
            }
        }

        /// <summary>
        /// Gets the height.
        /// </summary>
        public float Height
        {
            get
            {
                return this.Dimensions.Radius * 2f;
            }
        }

        /// <summary>
        /// Gets the X offset.
        /// </summary>
        public float OffsetX
        {
            get
            {
                // Centers the element on X. Example: Radius 8 gives Width 16 and an offset of -8.
                return -this.Width / 2f;
            }
        }

        /// <summary>
        /// Gets the Y offset.
        /// </summary>
        public float OffsetY
        {
            get
            {
                return -this.Height / 2f;
            }
        }

        /// <summary>
        /// Gets the width of the text box that hold the value of the hotspot.
        /// </summary>
        public float TextBoxWidth
        {
            get
            {
                // The text box is half the sensor size. Example: Radius 8 gives a text box 8 wide.
                return this.Width / 2;
            }
        }

        /// <summary>
        /// Gets the height of the text box that hold the value of the hotspot.
        /// </summary>
        public float TextBoxHeight
        {
            get
            {
                return this.Height / 2;
            }
        }

        /// <summary>
        /// Gets the X offset of the text box that hold the value of the hotspot in the forward direction.
        /// </summary>
        public float ForwardTextBoxOffsetX
        {
            get
            {
                // Example: text box width 8 places the forward box about 5.33 to the right. The
                // back box mirrors it to the left.
                return this.TextBoxWidth / 1.5f;
            }
        }

        /// <summary>
        /// Gets the X offset of the text box that hold the value of the hotspot in the back direction.
        /// </summary>
        public float BackTextBoxOffsetX
        {
            get
            {
                return -this.TextBoxWidth / 1.5f;
            }
        }

        /// <summary>
        /// Gets or sets a textual representation of the signal value of the hotspot in the forward direction.
        /// </summary>
        public string TextualValueForward
        {
            get
            {
                return this.textualValueForward;
            }

            set
            {
                this.SetPropertyBackingField(ref this.textualValueForward, value);
            }
        }

        /// <summary>
        /// Gets or sets a textual representation of the signal value of the hotspot in the back direction.
        /// </summary>
        public string TextualValueBack
        {
            get
            {
                return this.textualValueBack;
            }

            set
            {
                this.SetPropertyBackingField(ref this.textualValueBack, value);
            }
        }

        /// <summary>
        /// Gets the view-model of the forward LED.
        /// </summary>
        public LedViewModel LedViewModelForward { get; }

        /// <summary>
        /// Gets the view-model of the back LED.
        /// </summary>
        public LedViewModel LedViewModelBack { get; }

        /// <summary>
        /// Gets the view-model of the forward hotspot.
        /// </summary>
        public HotspotViewModel HotspotViewModelForward { get; }

        /// <summary>
        /// Gets the view-model of the back hotspot.
        /// </summary>
        public HotspotViewModel HotspotViewModelBack { get; }

        /// <summary>
        /// Updates the textual signal values.
        /// </summary>
        public void UpdateTextualValues()
        {
            // While textual values are off, each text is filled only while still null and then
            // left as is. While on, it is refreshed on every call. A missing hotspot yields null,
            // so that text stays eligible for refresh.
            if (this.isTextualValuesEnabled || this.TextualValueForward == null)
            {
                this.TextualValueForward = this.HotspotViewModelForward?.RawValue.ToString();
            }

            if (this.isTextualValuesEnabled || this.TextualValueBack == null)
            {
                this.TextualValueBack = this.HotspotViewModelBack?.RawValue.ToString();
            }
        }

        /// <summary>
        /// Debounces dimension changes: textual values are hidden during the change and restored
        /// only by the handler whose FrameIndex is still current after 100 ms. Example: with three
        /// changes inside 100 ms, only the last handler restores.
        /// </summary>
        private async void OnDimensionsChanged(object sender, EventArgs e)
        {
            // Later handlers in the same burst would read false here, because the line below has
            // already cleared the flag.
            if (!this.wasTextualValuesEnabled.HasValue)
            {
                this.wasTextualValuesEnabled = this.IsTextualValuesEnabled;
            }

            // This runs OnIsTextualValuesEnabledChanged, which writes false to the model and
            // closes the details panels until the restore.
            this.IsTextualValuesEnabled = false;
            var frameIndex = this.Dimensions.FrameIndex;
            await Task.Delay(100);

            // A newer dimension change superseded this one, and that handler performs the restore.
            if (this.Dimensions.FrameIndex != frameIndex)
            {
                return;
            }

            this.IsTextualValuesEnabled = this.wasTextualValuesEnabled.Value;
            // Cleared so the next burst captures a fresh value.
            this.wasTextualValuesEnabled = null;
            // Refreshes positions once the burst has settled. Text box properties are included
            // only if the restored flag is true.
            this.NotifyDimensionsDependentPropertyChanged();
        }

        private void OnIsTextualValuesEnabledChanged()
        {
            this.NotifyDimensionsDependentPropertyChanged();
            this.Model.SetHotspotWithTextualValuesEnabled(this.HotspotDescriptor.LedIndexForward, this.HotspotDescriptor.LedIndexBack, this.IsTextualValuesEnabled);

            if (this.HotspotViewModelBack != null)
            {
                this.HotspotViewModelBack.DetailsViewModel.IsOpen = this.isTextualValuesEnabled;
            }

            if (this.HotspotViewModelForward != null)
            {
                this.HotspotViewModelForward.DetailsViewModel.IsOpen = this.isTextualValuesEnabled;
            }
        }

        private void NotifyDimensionsDependentPropertyChanged()
        {
            this.NotifyPropertyChanged(nameof(this.X));
            this.NotifyPropertyChanged(nameof(this.Y));
            this.NotifyPropertyChanged(nameof(this.Width));
            this.NotifyPropertyChanged(nameof(this.Height));
            this.NotifyPropertyChanged(nameof(this.OffsetX));
            this.NotifyPropertyChanged(nameof(this.OffsetY));

            // Text box geometry is only notified while textual values are shown.
            if (this.IsTextualValuesEnabled)
            {
                this.NotifyPropertyChanged(nameof(this.TextBoxWidth));
                this.NotifyPropertyChanged(nameof(this.TextBoxHeight));
                this.NotifyPropertyChanged(nameof(this.ForwardTextBoxOffsetX));
                this.NotifyPropertyChanged(nameof(this.BackTextBoxOffsetX));
            }
        }

        /// <summary>
        /// A model-wide clear turns this sensor off. Through the change callback, this also writes
        /// false back to the model and closes the details panels.
        /// </summary>
        private void OnTextualValuesCleared(object sender, EventArgs e)
        {
            this.IsTextualValuesEnabled = false;
        }
    }
}
