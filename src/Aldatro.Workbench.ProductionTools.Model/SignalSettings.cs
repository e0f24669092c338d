namespace Aldatro.Workbench.ProductionTools.Model
{
    /// <summary>
    /// Limits for one signal, found by its zero-based Index. Each limit has a default stored beside
    /// the current value. ReferenceValue is nullable, so an unset reference stays distinct from
    /// zero.
    /// </summary>
    public class SignalSettings
    {
        /// <summary>
        ///   Gets or sets the zero-based signal index.
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        ///   Gets or sets the default upper limit.
        /// </summary>
        public int DefaultUpperLimit { get; set; }

        /// <summary>
        ///   Gets or sets the upper limit.
        /// </summary>
        public int UpperLimit { get; set; }

        /// <summary>
        ///   Gets or sets the default lower limit.
        /// </summary>
        public int DefaultLowerLimit { get; set; }

        /// <summary>
        ///   Gets or sets the lower limit.
        /// </summary>
        public int LowerLimit { get; set; }

        /// <summary>
        /// Gets or sets the reference value.
        /// </summary>
        public double? ReferenceValue { get; set; }
    }
}
