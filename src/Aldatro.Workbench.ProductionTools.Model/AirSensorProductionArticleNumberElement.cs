namespace Aldatro.Workbench.ProductionTools.Model
{
    /// <summary>
    ///   An element of a composite article number: its name, its value and the test threshold it selects.
    /// </summary>
    public class AirSensorProductionArticleNumberElement
    {
        /// <summary>
        /// All three start null until set.
        /// </summary>
        public string Name { get; set; }

        public string Value { get; set; }

        public string ThresholdTitle { get; set; }
    }
}
