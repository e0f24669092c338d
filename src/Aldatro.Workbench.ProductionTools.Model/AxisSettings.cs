namespace Aldatro.Workbench.ProductionTools.Model
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    ///   The settings of an axis of a light guide validation test: which signals it checks, their limits and how many samples make a test.
    /// </summary>
    public class AxisSettings
    {
        public string Caption { get; set; }

        /// <summary>
        ///   Gets or sets the index of the device's signal axis.
        /// </summary>
        public int Index { get; set; }

        public int MinSignalIndex { get; set; }

        public int MaxSignalIndex { get; set; }

        public int DefaultLowerLimit { get; set; }

        public int DefaultUpperLimit { get; set; }

        /// <summary>
        /// Counts frames, not values: at 1 an axis completes after its first frame.
        /// </summary>
        public int RequiredSampleCount { get; set; } = 1;

        public List<SignalSettings> SignalSettings { get; set; } = new List<SignalSettings>();

        /// <summary>
        ///   Gives every signal from <see cref="MinSignalIndex" /> to <see cref="MaxSignalIndex" /> the default limits.
        /// </summary>
        public void GenerateSignalSettings()
        {
            // Makes MaxSignalIndex - MinSignalIndex + 1 signals, so 3 to 7 gives five; Max = Min -
            // 1 gives none, and a lower Max makes Enumerable.Range throw
            // ArgumentOutOfRangeException.
            this.SignalSettings = Enumerable.Range(this.MinSignalIndex, this.MaxSignalIndex - this.MinSignalIndex + 1)
                .Select(index => new SignalSettings
                                 {
                                     Index = index,
                                     DefaultLowerLimit = this.DefaultLowerLimit,
                                     LowerLimit = this.DefaultLowerLimit,
                                     DefaultUpperLimit = this.DefaultUpperLimit,
                                     UpperLimit = this.DefaultUpperLimit,
                                 })
                .ToList();
        }

        /// <summary>
        ///   Follows an edited signal range: signals still in it keep their limits, new ones get the default limits.
        /// </summary>
        public void UpdateSignalSettings()
        {
            // Taken before GenerateSignalSettings replaces the list; ToDictionary throws on
            // duplicate signal indexes.
            var previous = this.SignalSettings.ToDictionary(s => s.Index);
            this.GenerateSignalSettings();
            // Kept signals keep their own limits and defaults, even when the axis defaults have
            // changed.
            this.SignalSettings = this.SignalSettings.Select(s => previous.TryGetValue(s.Index, out var kept) ? kept : s).ToList();
        }
    }
}
