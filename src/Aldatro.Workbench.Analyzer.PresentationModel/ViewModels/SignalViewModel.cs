/*
 * Serves as the base for one displayed signal: its position, visualization mode, bar height,
 * current raw value and a details panel. A derived class calls the protected Setup once after
 * construction. Setup builds the details view model from Caption, so the derived class must have
 * everything Caption needs in place first. Each new SignalValue is handed to the details panel,
 * and any change to X or Y raises PositionChanged for positioning through IPositionable.
 */
using System;
using System.Windows.Input;
using System.Windows.Media;
using Aldatro.Common.Model;
using Aldatro.Common.PresentationModel.ViewModels;

namespace Aldatro.Workbench.Analyzer.PresentationModel.ViewModels
{
    // This class provides view-model backing for a single signal.

    public abstract class SignalViewModel : HierarchicalViewModelBase<object>, IPositionable
    {
        protected SignalViewModel() : base(null, null)
        {
        }

        public abstract string Caption { get; }

        public abstract string Key { get; }

        private ushort signalValue;

        // We do not yet know what signal, visualization mode, and so on until this is explicitly set up with the proper
        // values after construction.
        protected void Setup(SamplePrecision precision, double x, double y, 
            SignalVisualizationMode visualizationMode, int barHeight)
        {
            Precision = precision;
            X = x;
            Y = y;
            VisualizationMode = visualizationMode;
            BarHeight = barHeight;

            // Scales raw values against the precision's maximum; if that maximum were 1000, a
            // value of 250 would normalize to 0.25.
            signalNormalizationFactor = 1.0 / Precision.GetMaxValue();

            ToggleDetailsCommand = CreateCommand(OnToggleDetails);

            DetailsViewModel = ViewModelFactory.CreateViewModel<SignalDetailsViewModel>();
            // Every signal built on this class gets the same fixed blue tones for its details
            // chart.
            DetailsViewModel.Setup(Caption, Precision, Color.FromArgb(170, 0x00, 0x00, 0x88),
                Color.FromArgb(170, 0x00, 0x00, 0xFF));
        }

        public SignalDetailsViewModel DetailsViewModel { get; private set; }

        public ICommand ToggleDetailsCommand { get; private set; }

        private double x;
        public double X
        {
            get => x;
            set => SetPropertyBackingField(ref x, value, OnXChanged);
        }

        private double y;
        public double Y
        {
            get => y;
            set => SetPropertyBackingField(ref y, value, OnYChanged);
        }

        private SignalVisualizationMode visualizationMode;
        public SignalVisualizationMode VisualizationMode
        {
            get => visualizationMode;
            set => SetPropertyBackingField(ref visualizationMode, value);
        }

        public SamplePrecision Precision { get; private set; }

        public ushort SignalValue
        {
            get => signalValue;
            set
            {
                // Only the field is set and no change notice is raised here; each assignment, even
                // of an unchanged value, counts as a new sample in the details statistics.
                signalValue = value;

                DetailsViewModel.AddSignalValue(value);
            }
        }

        /// <summary>
        /// Starts at 1.0, so before Setup the normalized value equals the raw value.
        /// </summary>
        private double signalNormalizationFactor = 1.0;
        public double NormalizedSignalValue => signalValue * signalNormalizationFactor;

        public event EventHandler PositionChanged;

        private int barHeight;
        public int BarHeight
        {
            get => barHeight;
            private set => SetPropertyBackingField(ref barHeight, value);
        }

        private void OnToggleDetails()
        {
            // Flipping IsOpen makes the details panel raise its Toggled event and start charting
            // new values.
            DetailsViewModel.IsOpen = !DetailsViewModel.IsOpen;
        }

        private void OnXChanged()
        {
            RaisePositionChanged();
        }

        private void OnYChanged()
        {
            RaisePositionChanged();
        }

        private void RaisePositionChanged()
        {
            PositionChanged.Raise(this);
        }
    }
}
