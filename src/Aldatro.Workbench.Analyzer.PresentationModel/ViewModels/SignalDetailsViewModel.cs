/*
 * Values arrive through AddSignalValue. Totals always accumulate, but the chart is fed and
 * property changes are raised only while IsOpen is true, so a closed panel keeps counting without
 * updating the view. Setup must run before values are added, because it creates the chart view
 * model that open-panel updates call into. The commands close the panel, reset the statistics and
 * switch highlighting, while Toggled and IsHighlightedChanged tell the owner when the panel opens
 * or closes and when highlighting changes.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows.Input;
using System.Windows.Media;
using Aldatro.Common.Model;
using Aldatro.Common.PresentationModel.Assets;
using Aldatro.Common.PresentationModel.ViewModels;

namespace Aldatro.Workbench.Analyzer.PresentationModel.ViewModels
{
    // This class is view-model backing for an expandable info section for a single pd signal, providing
    // view-model backing for the mini-time chart it contains, handling the details toggle state, and accumulating
    // signal statistics (min, max, avg, diff).
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class SignalDetailsViewModel : PresentableViewModelBase<object>
    {
        public SignalDetailsViewModel()
        {
            // Commands are created once here; Setup only fills in the caption, precision and
            // chart.
            CloseCommand = CreateCommand(OnClose);
            ResetCommand = CreateCommand(OnReset);
            EnableHighlightingCommand = CreateCommand(OnEnableHighlighting);
            DisableHighlightingCommand = CreateCommand(OnDisableHighlighting);
        }

        public SignalGraphViewModel GraphViewModel { get; private set; }

        public ICommand CloseCommand { get; }

        public ICommand ResetCommand { get; }

        public ICommand EnableHighlightingCommand { get; }

        public ICommand DisableHighlightingCommand { get; }

        public Uri DeleteIcon => StandardIcons.RemoveUri;

        public Uri ResetIcon => StandardIcons.RefresnUri;

        public event EventHandler Toggled;

        public event EventHandler IsHighlightedChanged;

        public SamplePrecision Precision { get; private set; }

        private string caption;
        public string Caption => caption;

        /// <summary>
        /// Lists current, min, max, average and difference in that order, e.g. "[ 7 | 2 | 9 | 5 | 7
        /// ]".
        /// </summary>
        public string CaptionDetails => $"[ {CurrentValue} | {MinValue} | {MaxValue} | {AverageValue} | {MinMaxDifference} ]";

        private bool isExpanded = true;
        public bool IsExpanded
        {
            get => isExpanded;
            set => SetPropertyBackingField(ref isExpanded, value);
        }

        private bool isOpen;
        public bool IsOpen
        {
            get => isOpen;
            set => SetPropertyBackingField(ref isOpen, value, OnIsOpenChanged);
        }

        private bool isHighlighted;
        public bool IsHighlighted
        {
            get => isHighlighted;
            set => SetPropertyBackingField(ref isHighlighted, value, OnIsHighlightedChanged);
        }

        /// <summary>
        /// Nullable fields tell "no sample yet" apart from a real 0, though the getters still
        /// report 0 until the first value arrives.
        /// </summary>
        private int? currentValue = null;
        [PresentableProperty("Now")]
        public int CurrentValue
        {
            get => currentValue ?? 0;
            private set => SetPropertyBackingField(ref currentValue, value);
        }

        private int? minValue = null;
        [PresentableProperty("Min")]
        public int MinValue
        {
            get => minValue ?? 0;
            private set => SetPropertyBackingField(ref minValue, value);
        }

        private int? maxValue = null;
        [PresentableProperty("Max")]
        public int MaxValue
        {
            get => maxValue ?? 0;
            private set => SetPropertyBackingField(ref maxValue, value);
        }

        /// <summary>
        /// The running sum is a long so it can exceed the int range over many samples; the average
        /// uses integer division, so values 3 and 4 give 7 / 2 = 3.
        /// </summary>
        private long totalValueSum = 0;
        private int totalValueCount = 0;
        [PresentableProperty("Avg")]
        public int AverageValue => totalValueCount == 0 ? 0 : (int)(totalValueSum / totalValueCount);

        /// <summary>
        /// Reads the getters, so before any sample it is 0 - 0 = 0.
        /// </summary>
        [PresentableProperty("Diff")]
        public int MinMaxDifference => MaxValue - MinValue;

        public void Setup(string caption, SamplePrecision precision, Color deepColor, Color lightColor)
        {
            this.caption = caption;
            Precision = precision;

            GraphViewModel = ViewModelFactory.CreateViewModel<SignalGraphViewModel>();
            GraphViewModel.Setup(Precision, deepColor, lightColor);
        }

        public void Reset()
        {
            // CurrentValue goes through its setter so the view sees 0, while min and max return to
            // null so the next sample seeds both; the chart's points are not cleared.
            CurrentValue = 0;
            minValue = null;
            maxValue = null;
            totalValueCount = 0;
            totalValueSum = 0;

            // Min and max were cleared through their fields, so their notices are raised here
            // along with those for the derived values.
            NotifyPropertyChanged(nameof(AverageValue));
            NotifyPropertyChanged(nameof(MinMaxDifference));
            NotifyPropertyChanged(nameof(MinValue));
            NotifyPropertyChanged(nameof(MaxValue));
            NotifyPropertyChanged(nameof(Caption));
            NotifyPropertyChanged(nameof(CaptionDetails));
        }

        public void AddSignalValue(int value)
        {
            if (IsOpen)
            {
                CurrentValue = value;
                // A null minimum counts as int.MaxValue and a null maximum as int.MinValue, so a
                // first sample of 5 becomes both; a later 2 lowers only the minimum.
                MinValue = Math.Min(minValue ?? int.MaxValue, value);
                MaxValue = Math.Max(maxValue ?? int.MinValue, value);

                NotifyPropertyChanged(nameof(AverageValue));
                NotifyPropertyChanged(nameof(MinMaxDifference));
                NotifyPropertyChanged(nameof(Caption));
                NotifyPropertyChanged(nameof(CaptionDetails));

                GraphViewModel.AddSignalValue(value);
            }
            else
            {
                // While closed, the fields are written directly, so no notices are raised and the
                // chart gets no points; statistics shown after a later open still include these
                // samples.
                currentValue = value;
                minValue = Math.Min(minValue ?? int.MaxValue, value);
                maxValue = Math.Max(maxValue ?? int.MinValue, value);
            }

            // Sum and count grow in both branches, so the average covers every sample since the
            // last Reset.
            totalValueSum += value;
            totalValueCount += 1;
        }

        private void OnIsHighlightedChanged()
        {
            IsHighlightedChanged.Raise(this);
        }

        private void OnClose()
        {
            IsOpen = false;
        }

        private void OnReset()
        {
            Reset();
        }

        /// <summary>
        /// Opening forces IsExpanded back to true, so a panel collapsed earlier reopens expanded;
        /// closing leaves IsExpanded as it was.
        /// </summary>
        private void OnIsOpenChanged()
        {
            RaiseToggled();

            if (IsOpen)
            {
                IsExpanded = true;
            }
        }

        private void RaiseToggled()
        {
            Toggled.Raise(this);
        }

        private void OnEnableHighlighting()
        {
            IsHighlighted = true;
        }

        private void OnDisableHighlighting()
        {
            IsHighlighted = false;
        }
    }
}
