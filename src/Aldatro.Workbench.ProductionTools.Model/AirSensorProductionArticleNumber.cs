using System.Collections.Generic;
using Aldatro.Common.IO.Json;

namespace Aldatro.Workbench.ProductionTools.Model
{
    /// <summary>
    ///   An article number of the air sensor production test, with its elements where its format is composite.
    /// </summary>
    public class AirSensorProductionArticleNumber
    {
        public string Name { get; set; }

        public ArticleNumberFormat Format { get; set; }

        /// <summary>
        /// Starts as an empty list, not null. It stays empty for a format that is not composite.
        /// </summary>
        public List<AirSensorProductionArticleNumberElement> Elements { get; set; } = new List<AirSensorProductionArticleNumberElement>();

        /// <summary>
        /// Members that do not round-trip through JSON are not carried into the copy.
        /// </summary>
        public AirSensorProductionArticleNumber DeepCopy()
        {
            return JsonHelper.CloneThroughJson(this);
        }
    }
}
