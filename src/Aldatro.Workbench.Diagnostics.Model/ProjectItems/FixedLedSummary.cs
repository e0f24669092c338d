/*
 * Holds one fixed-LED measurement run and writes it out as a CSV file. A summary owns an array of
 * measurements, and each measurement is a level plus an ordered set of keyed sample values.
 * ExportToCsvAsync writes a metadata block, then a header built from the first measurement's
 * sample keys, then one row per measurement. The file goes into the project's per-item export
 * folder, and its full path is returned.
 */
using Aldatro.Common.Csv;
using Aldatro.Workbench.Framework.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Aldatro.Workbench.Diagnostics.Model.ProjectItems
{
    public class FixedLedSummary
    {
        public FixedLedSummary()
        {
        }

        public FixedLedSummary(
            FixedLedSummaryProjectItem projectItem,
            DateTime timestamp,
            int sampleCount,
            int ledCount,
            int minValue, 
            int maxValue,
            IEnumerable<FixedLedMeasurement> measurements)
        {
            ProjectItem = projectItem;
            Timestamp = timestamp;
            SampleCount = sampleCount;
            LedCount = ledCount;
            MinValue = minValue;
            MaxValue = maxValue;
            // ToArray takes a snapshot, so later changes to the source sequence do not reach the
            // summary.
            Measurements = measurements.ToArray();
        }

        public FixedLedSummaryProjectItem ProjectItem { get; }
        public DateTime Timestamp { get; }
        public int SampleCount { get; }
        public int LedCount { get; }
        public int MinValue { get; }
        public int MaxValue { get; }
        public FixedLedMeasurement[] Measurements { get; }

        public Task<string> ExportToCsvAsync()
        {
            // Runs the folder creation and the file write on the thread pool; the task's result is
            // the full path of the written file.
            return Task.Run(() =>
            {
                var moduleExportFolderName = $"user\\exports\\{ProjectItem.Name}";
                var moduleExportFolder =
                    ProjectItem.Project.GetLocalDirectoryInfo(moduleExportFolderName);
                if (!moduleExportFolder.Exists)
                {
                    moduleExportFolder.Create();
                }

                // The name comes only from the timestamp, so a second export of the same summary
                // overwrites the earlier file through WriteAllText.
                var fileName = $"{Timestamp.ToFileNameFriendlyString()}.csv";
                var file = moduleExportFolder.GetFile(fileName);

                var metaDataBuilder = new CsvBuilder();
                metaDataBuilder
                    .AddRow(@"\META")
                    .AddRow("Timestamp", Timestamp)
                    .AddRow("Led Count", LedCount)
                    .AddRow("Min Level", MinValue)
                    .AddRow("Max Level", MaxValue)
                    .AddRow(@"\DATA");

                var csvFileContent = metaDataBuilder.Build();

                // With no measurements, only the metadata block is written, and nothing follows
                // the DATA marker row.
                if (Measurements.Any())
                {
                    var colums = new List<string> { "Level" };
                    // Header columns follow the first measurement's sample order, and each row
                    // assumes that every measurement lists the same keys in the same order;
                    // otherwise values land under the wrong header.
                    foreach (var sample in Measurements.First().Samples)
                    {
                        colums.Add(sample.Key);
                    }

                    var columnBuilder = new CsvBuilder();
                    columnBuilder.AddRow(colums);

                    // For a measurement of level 3 with samples A=1.5 and B=2, the header holds
                    // Level, A, B and the row holds 3, 1.5, 2.
                    foreach (var measure in Measurements)
                    {
                        columnBuilder.AddValue(measure.Level);
                        foreach (var sample in measure.Samples)
                        {
                            columnBuilder.AddValue(sample.Value);
                        }
                        columnBuilder.NewLine();
                    }

                    csvFileContent += columnBuilder.Build();
                }

                System.IO.File.WriteAllText(file.FullName, csvFileContent);
                return file.FullName;
            });
        }
    }

    /// <summary>
    /// One level's readings. The order of Samples sets the CSV column order for the whole export
    /// when this is the first measurement.
    /// </summary>
    public class FixedLedMeasurement
    {
        public FixedLedMeasurement()
        {
        }

        public FixedLedMeasurement(int level, IEnumerable<FixedLedSample> samples)
        {
            Level = level;
            Samples = samples.ToArray();
        }

        public int Level { get; set; }
        public FixedLedSample[] Samples { get;set;}
    }

    public class FixedLedSample
    {
        public FixedLedSample()
        {
        }

        public FixedLedSample(string key, double value)
        {
            Key = key;
            Value = value;
        }

        public string Key { get; set; }
        public double Value { get;set;}
    }
}
