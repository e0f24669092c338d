/*
 * An axis builds one Signal per entry of its settings' SignalSettings, passes each frame's samples
 * to those signals and counts the frames, then turns them into an AxisResult. The owning item uses
 * them in a fixed order: ClearSamples at test start, HandleSamples for each frame until
 * HasRequiredSamples, then Validate. CreateSignals rebuilds the signals after the settings change
 * and resets the count. SignalsChanged and DataHandled tell listeners about these changes.
 */
namespace Aldatro.Workbench.ProductionTools.Model
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    ///   An axis of a light guide validation test: its signals, each checked against its limits.
    /// </summary>
    public class Axis
    {
        private List<Signal> signals = new List<Signal>();

        public Axis(LightGuideValidationTestProjectItem parentProjectItem, AxisSettings settings)
        {
            this.ParentProjectItem = parentProjectItem;
            this.Settings = settings;
            // This runs inside the constructor, before anyone can subscribe, so the SignalsChanged
            // raised here reaches no handler.
            this.CreateSignals();
        }

        public event EventHandler SignalsChanged;

        public event EventHandler DataHandled;

        public LightGuideValidationTestProjectItem ParentProjectItem { get; }

        public AxisSettings Settings { get; }

        public int Index => this.Settings.Index;

        public IEnumerable<Signal> Signals => this.signals;

        public int HandledSampleCount { get; private set; }

        /// <summary>
        /// With the default RequiredSampleCount of 1, a single frame is enough; a count of 0 or
        /// less makes this true before any frame arrives.
        /// </summary>
        public bool HasRequiredSamples => this.HandledSampleCount >= this.Settings.RequiredSampleCount;

        public void CreateSignals()
        {
            // Replaces the whole list, so samples gathered by the previous Signal objects are
            // dropped along with them.
            this.signals = this.Settings.SignalSettings.Select(s => new Signal(s)).ToList();
            this.HandledSampleCount = 0;
            this.SignalsChanged.Raise(this);
        }

        public void Delete()
        {
            // Only asks the parent to drop this axis; the parent raises AxisRemoved if the axis
            // was in its list.
            this.ParentProjectItem.RemoveAxis(this);
        }

        internal void ClearSamples()
        {
            foreach (var signal in this.signals)
            {
                signal.ClearSamples();
            }

            this.HandledSampleCount = 0;
            this.DataHandled.Raise(this);
        }

        /// <summary>
        ///   Takes one frame of the axis's samples, indexed by signal index.
        /// </summary>
        internal void HandleSamples(ushort[] samples)
        {
            // A signal whose index is not in the frame gets no sample, but the frame still counts.
            // For example, with a 10-value frame, signal 12 is skipped while HandledSampleCount
            // still rises by one.
            foreach (var signal in this.signals.Where(s => s.Index < samples.Length))
            {
                signal.HandleSample(samples[signal.Index]);
            }

            this.HandledSampleCount++;
            this.DataHandled.Raise(this);
        }

        internal AxisResult Validate()
        {
            foreach (var signal in this.signals)
            {
                signal.ValidateSignal();
            }

            // Values keeps the order of the signal list and FirstSignalIndex comes from
            // MinSignalIndex; SetLimitsFromResults relies on Values[i] belonging to signals[i].
            return new AxisResult
                   {
                       Index = this.Index,
                       Caption = this.Settings.Caption,
                       FirstSignalIndex = this.Settings.MinSignalIndex,
                       Values = this.signals.Select(s => s.ActualValue).ToArray(),
                       IsValid = this.signals.All(s => s.IsValid),
                   };
        }
    }
}
