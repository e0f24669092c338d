namespace Aldatro.Workbench.ProductionTools.Model
{
    /// <summary>
    ///   What a light guide validation test measured on one axis: the average of each signal, from the axis's first signal index on.
    /// </summary>
    public class AxisResult
    {
        public int Index { get; set; }

        public string Caption { get; set; }

        public int FirstSignalIndex { get; set; }

        /// <summary>
        /// Values[i] is signal FirstSignalIndex + i; with FirstSignalIndex 4, Values[2] is signal
        /// 6.
        /// </summary>
        public int[] Values { get; set; }

        public bool IsValid { get; set; }
    }
}
