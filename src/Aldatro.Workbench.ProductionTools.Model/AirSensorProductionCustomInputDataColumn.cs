namespace Aldatro.Workbench.ProductionTools.Model
{
    /// <summary>
    ///   A value of custom input data; a test does not start while a column that is not optional is empty.
    /// </summary>
    public class AirSensorProductionCustomInputDataColumn
    {
        /// <summary>
        /// Optional defaults to false, so a new column must be filled.
        /// </summary>
        public string Value { get; set; }

        public bool Optional { get; set; }
    }
}
