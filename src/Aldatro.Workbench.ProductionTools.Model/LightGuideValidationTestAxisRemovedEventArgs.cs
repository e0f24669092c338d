namespace Aldatro.Workbench.ProductionTools.Model
{
    /// <summary>
    /// Carries the axis removed from a light guide validation test, with the same Axis property as
    /// the added-axis arguments.
    /// </summary>
    public class LightGuideValidationTestAxisRemovedEventArgs : LightGuideValidationTestAxisChangedEventArgsBase
    {
        /// <summary>
        ///   Initializes a new instance of the <see cref="LightGuideValidationTestAxisRemovedEventArgs" /> class.
        /// </summary>
        /// <param name="axis">The removed axis.</param>
        public LightGuideValidationTestAxisRemovedEventArgs(Axis axis)
            : base(axis)
        { }
    }
}
