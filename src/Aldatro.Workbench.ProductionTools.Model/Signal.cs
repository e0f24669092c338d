/*
 * Tracks one measured signal: HandleSample collects raw 16-bit samples, and ActualValue is kept as
 * their truncated mean. The limits and the reference value live in the SignalSettings object given
 * to the constructor, so their setters write through to it and raise change events. ValidateSignal
 * compares ActualValue with the inclusive limits and sets the validity flags, and ClearSamples
 * resets the samples for a new measurement. ExtractSettings and ApplySettings copy the limits out
 * of and into a signal.
 */
namespace Aldatro.Workbench.ProductionTools.Model
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Aldatro.Common;

    public class Signal : ObservableBase
    {
        /// <summary>
        /// Held by reference, not copied, so the limit and reference-value setters change this
        /// shared object.
        /// </summary>
        private SignalSettings settings;
        private int actualValue;
        private bool isValid;
        private double averageRatio;
        private bool limitsOk;
        private bool averageOk;
        /// <summary>
        /// Every sample since the last ClearSamples; ActualValue is their mean, so earlier samples
        /// keep their weight.
        /// </summary>
        private readonly List<UInt16> samples = new List<UInt16>();

        public Signal(SignalSettings settings)
        {
            this.settings = settings;
            // Built once from the settings index, e.g. index 3 gives "S3"; later index changes
            // don't rename it.
            this.Name = $"S{this.Index}";
        }

        public string Name { get; private set; }

        public SignalSettings Settings
        {
            get { return this.settings; }
        }

        public int Index
        {
            get { return this.settings.Index; }
        }

        public bool IsValid
        {
            get
            {
                return this.isValid;
            }
            set
            {
                this.isValid = value;
                this.RaiseIsValidChanged();
            }
        }

        /// <summary>
        /// UpperLimit, LowerLimit and ReferenceValue raise their event on every set, even when the
        /// value is unchanged.
        /// </summary>
        public int UpperLimit
        {
            get 
            { 
                return this.settings.UpperLimit; 
            }
            set 
            { 
                this.settings.UpperLimit = value;
                this.RaiseLimitValueChanged();
            }
        }

        public int LowerLimit
        {
            get
            {
                return this.settings.LowerLimit;
            }
            set
            {
                this.settings.LowerLimit = value;
                this.RaiseLimitValueChanged();
            }
        }

        public int ActualValue
        {
            get
            {
                return this.actualValue;
            }
            private set
            {
                // OnActualValueChanged is passed as the callback that raises ActualValueChanged.
                this.SetPropertyBackingField(ref this.actualValue, value, this.OnActualValueChanged);
            }
        }

        public double? ReferenceValue
        {
            get
            {
                return this.settings.ReferenceValue;
            }
            set
            {
                this.settings.ReferenceValue = value;
                this.RaiseReferenceValueChanged();
            }
        }

        /// <summary>
        ///   Gets or sets the average ratio. Percentage.
        /// </summary>
        /// <value>The average ratio. Percentage of the received raw value and reference value.</value>
        public double AverageRatio
        {
            get { return this.averageRatio; }
            // Only stored and announced here; nothing in this class computes the ratio.
            set
            {
                this.averageRatio = value;
                this.RaiseAverageRatioChanged();
            }
        }

        /// <summary>
        ///   Gets or sets if the signal is within its upper and lower limit.
        /// </summary>
        public bool LimitsOk
        {
            get { return this.limitsOk; }
            // LimitsOk and AverageOk both raise IsValidChanged rather than an event of their own.
            set
            {
                this.limitsOk = value;
                this.RaiseIsValidChanged();
            }
        }

        /// <summary>
        ///   Gets or sets if the average ratio validation succeeded or not.
        /// </summary>
        public bool AverageOk
        {
            get { return this.averageOk; }
            set
            {
                this.averageOk = value;
                this.RaiseIsValidChanged();
            }
        }

        public event EventHandler ActualValueChanged;

        public event EventHandler LimitValueChanged;

        public event EventHandler ReferenceValueChanged;

        public event EventHandler IsValidChanged;

        public event EventHandler AverageRatioChanged;

        /// <summary>
        /// Resets for a new measurement; ActualValue goes to 0 rather than keeping the old mean.
        /// </summary>
        public void ClearSamples()
        {
            this.samples.Clear();
        
            this.ActualValue = 0;
        }

        public void HandleSample(UInt16 sample)
        {
            this.samples.Add(sample);

            // Mean over all samples, truncated by the int cast: samples 100 and 101 average 100.5,
            // giving 100. The list is never empty here because the sample was just added.
            this.ActualValue = (int) this.samples.Select(s => (double)s).Average();
        }

        /// <summary>
        ///   Sets the valid flag to true or false depending on if the signal is within lower and upper limit span.
        /// </summary>
        public void ValidateSignal()
        {
            if (!this.samples.Any())
            {
                this.isValid = false;
            }
            
            // Limits are inclusive and no samples means invalid: with LowerLimit 50 and UpperLimit
            // 200, ActualValue 200 passes and 201 fails.
            var sampleOk = this.samples.Any() && (this.ActualValue >= this.LowerLimit && this.ActualValue <= this.UpperLimit);
            
            // LimitsOk and IsValid go through their setters, so IsValidChanged fires twice;
            // averageOk is set on the field and raises nothing.
            this.LimitsOk = sampleOk;
            this.IsValid = sampleOk;
            this.averageOk = sampleOk;
        }

        internal SignalSettings ExtractSettings()
        {
            // Copies only the index and the current limits; ReferenceValue and the default limits
            // stay null and 0 in the copy.
            return new SignalSettings
                   {
                       Index = this.Index,
                       UpperLimit = this.UpperLimit,
                       LowerLimit = this.LowerLimit,
                   };
        }

        /// <summary>
        /// Only the limits are taken over, through the setters, so LimitValueChanged fires twice;
        /// the index and reference value are kept.
        /// </summary>
        internal void ApplySettings(SignalSettings signalSettings)
        {
            this.UpperLimit = signalSettings.UpperLimit;
            this.LowerLimit = signalSettings.LowerLimit;
        }

        private void RaiseReferenceValueChanged()
        {
            this.ReferenceValueChanged.Raise(this);
        }

        private void OnActualValueChanged()
        {
            this.RaiseActualValueChanged();
        }

        private void RaiseActualValueChanged()
        {
            this.ActualValueChanged.Raise(this);
        }

        private void RaiseLimitValueChanged()
        {
            this.LimitValueChanged.Raise(this);
        }

        private void RaiseIsValidChanged()
        {
            this.IsValidChanged.Raise(this);
        }

        private void RaiseAverageRatioChanged()
        {
            this.AverageRatioChanged.Raise(this);
        }
    }
}
