using System.Collections.Generic;
using Aldatro.Common.IO.Json;

namespace Aldatro.Workbench.ProductionTools.Model
{
    /// <summary>
    ///   A row of custom input data: one column for each header of the configuration.
    /// </summary>
    public class AirSensorProductionCustomInputDataRow
    {
        public List<AirSensorProductionCustomInputDataColumn> Columns { get; set; } = new List<AirSensorProductionCustomInputDataColumn>();

        public AirSensorProductionCustomInputDataRow DeepCopy()
        {
            // Round-trips through JSON, so the copy gets its own list and column objects. Only
            // what the serializer writes is carried over.
            return JsonHelper.CloneThroughJson(this);
        }
    }
}
