namespace Aldatro.Workbench.ProductionTools.Model
{
    /// <summary>
    /// Carries the axis that was added to a light guide validation test; the base class stores it.
    /// </summary>
    public class LightGuideValidationTestAxisAddedEventArgs : LightGuideValidationTestAxisChangedEventArgsBase
    {
        /// <summary>
        ///   Initializes a new instance of the <see cref="LightGuideValidationTestAxisAddedEventArgs" /> class.
        /// </summary>
        /// <param name="axis">The added axis.</param>
        public LightGuideValidationTestAxisAddedEventArgs(Axis axis)
            : base(axis)
        { }
    }
}
