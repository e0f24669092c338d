using System;
using System.Collections.Generic;
using System.Linq;

namespace Aldatro.Workbench.ProductionTools.Model
{
    /// <summary>
    ///   The result of one air sensor production test run.
    /// </summary>
    public class AirSensorProductionTestResult
    {
        /// <summary>
        /// Several names share a value (Idle is NewTest, Succeeded is Passed, Fail is Continue,
        /// Redo is RedoTest), so a stored status cannot tell an alias from its original, and a
        /// switch with labels for both does not compile.
        /// </summary>
        public AirSensorProductionTestStatus Status { get; set; }

        /// <summary>
        ///   Gets the first failed check (an index into the item's ProductionTestStatusTexts), 0 when the test passed.
        /// </summary>
        public int TestResultIndex => TestResultIndexes.FirstOrDefault();

        /// <summary>
        ///   Gets or sets every failed check.
        /// </summary>
        public List<int> TestResultIndexes { get; set; } = new List<int>();

        /// <summary>
        ///   Gets or sets the touch statistics, null when the test ended before the touch test.
        /// </summary>
        public Statistics TouchStatistics { get; set; }

        public DateTime StartTime { get; set; }

        public string McuId { get; set; }

        public string FirmwareVersion { get; set; }

        public string ProductSerialNumber { get; set; }

        public string EndCapSerialNumber { get; set; }

        public string FrontLightGuideLotNumber { get; set; }

        public string ChassiLotNumber { get; set; }

        public string ExportFilePath { get; set; }

        /// <summary>
        ///   The touch positions across the sensor: their mean line and how far they stray from it.
        /// </summary>
        public class Statistics
        {
            public double Mean { get; set; }

            public double StandardDeviation { get; set; }

            public double MaxDeviation { get; set; }
        }
    }
}
