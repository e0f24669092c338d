/*
 * Writes one measurement run into a single folder. It keeps a semicolon-separated text file per
 * data kind and one for robot positions. It also writes JSON files for the configuration and test
 * result, plus a device information file. Data and position files are created on first use with a
 * header row and stay open in dataTextFiles until CloseAllStreams. Writing a sample ends the
 * current row in every open file.
 */
namespace Aldatro.Workbench.RobotTools.Model.RobotMeasurement
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Windows.Media.Media3D;
    using Aldatro.Common.IO.Json;
    using Aldatro.Common.Model.Channels;
    using Aldatro.Common.Utils;
    using Aldatro.DeviceInterface.Message;

    /// <summary>
    /// Handle robot measurement data
    /// </summary>
    public class RobotMeasurementDataFileHandler
    {
        /// <summary>
        /// Path used to store data.
        /// </summary>
        private readonly string projectExportPath;

        /// <summary>
        /// Open files keyed by type. Each key is added once by CreateFile, and the ContainsKey
        /// checks before it keep Dictionary.Add from throwing on a duplicate.
        /// </summary>
        private Dictionary<RobotMeasurementDataFileType, RobotMeasurementDataTextFile> dataTextFiles = new Dictionary<RobotMeasurementDataFileType, RobotMeasurementDataTextFile>();

        /// <summary>
        /// Initializes a new instance of the <see cref="RobotMeasurementDataFileHandler"/> class.
        /// </summary>
        public RobotMeasurementDataFileHandler(string projectExportPath)
        {
            this.projectExportPath = projectExportPath;
        }

        /// <summary>
        /// Writes a detailed robot measurement sample to a file
        /// </summary>
        /// <param name="sample">Sample data</param>
        public void WriteRobotMeasurementSample(RobotMeasurementSample sample)
        {
            foreach (var data in sample.Data)
            {
                WriteChannelData(data);
            }

            WriteRobotPositionInternal(sample.RobotPosition, sample.RobotPositionTime);

            // Newline
            foreach (var textFile in dataTextFiles)
            {
                textFile.Value.WriteLine();
            }
        }

        public void CloseAllStreams()
        {
            foreach (var textFile in dataTextFiles)
            {
                textFile.Value.Close();
            }
        }

        /// <summary>
        /// Opens the folder through the shell only if it exists, so nothing happens before the
        /// first file has been created.
        /// </summary>
        public void OpenFolderInExplorer()
        {
            var projectExportDirectoryInfo = new DirectoryInfo(projectExportPath);
            if (projectExportDirectoryInfo.Exists)
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(projectExportPath) { UseShellExecute = true });
            }
        }

        /// <summary>
        /// Returns an empty string when no file of that type has been created.
        /// </summary>
        public string GetLastWrittenLine(ChannelDataFormatType type)
        {
            dataTextFiles.TryGetValue(ChannelDataFormatTypeToRobotMeasurementDataFileType(type), out var file);
            if (file == null)
            {
                return "";
            }

            return file.LastWrittenLine;
        }

        /// <summary>
        /// Gives the file's RowIndex, or 0 when the type has no file yet; GenerateInvalidData
        /// requires more than 1.
        /// </summary>
        public uint GetNumberOfRowsWritten(ChannelDataFormatType type)
        {
            dataTextFiles.TryGetValue(ChannelDataFormatTypeToRobotMeasurementDataFileType(type), out var file);
            if (file == null)
            {
                return 0;
            }

            return file.RowIndex;
        }

        /// <summary>
        /// Writes a complete line to an existing file only, and returns false instead of creating
        /// the file.
        /// </summary>
        public bool WriteLine(ChannelDataFormatType type, string line)
        {
            dataTextFiles.TryGetValue(ChannelDataFormatTypeToRobotMeasurementDataFileType(type), out var file);
            if (file == null)
            {
                return false;
            }

            file.WriteLine(line);

            return true;
        }

        /// <summary>
        /// Unlike WriteRobotPositionInternal, this neither creates the file nor leaves the row
        /// open. It returns false when no position file exists and ends the line itself.
        /// </summary>
        public bool WriteRobotPosition(Vector3D robotPosition, DateTime robotPositionTime)
        {
            dataTextFiles.TryGetValue(RobotMeasurementDataFileType.RobotPositions, out var file);

            if (file == null)
            {
                return false;
            }

            file.Write(robotPositionTime.ToFileNameFriendlyString() + ";" + PositionToCSVString(robotPosition));
            file.WriteLine();

            return true;
        }

        /// <summary>
        /// Writes a header and one value row to a separate file that is closed at once and never
        /// stored in dataTextFiles. When PlatformInformation is null, every field, including the
        /// MCU id, comes out empty.
        /// </summary>
        public void CreateDeviceInformationFile(DeviceInformationData deviceInfo)
        {
            var projectExportDirectoryInfo = new DirectoryInfo(projectExportPath);
            if (!projectExportDirectoryInfo.Exists)
            {
                projectExportDirectoryInfo.Create();
            }

            // The MCU identifier bytes are written as a hex string.
            string mcuId = deviceInfo.PlatformInformation != null ? ByteConverter.ToHexString(deviceInfo.PlatformInformation.MCUUniqueIdentifier) : null;

            var infoFile = new RobotMeasurementDataTextFile();
            infoFile.CreateFile(projectExportDirectoryInfo.FullName, "DeviceInformation");
            infoFile.WriteLine("FirmwareVersion;MCUID;PlatformVersion;ProtocolVersion;HardwareVersion;HardwareIdentifier;ProjectReference;PlatformReference;BuildDate;BuildTime");
            infoFile.WriteLine($"{deviceInfo.PlatformInformation?.FirmwareVersion};" +
                               $"{mcuId};" +
                               $"{deviceInfo.PlatformInformation?.PlatformVersion};" +
                               $"{deviceInfo.PlatformInformation?.ProtocolVersion};" +
                               $"{deviceInfo.PlatformInformation?.HardwareVersion};" +
                               $"{deviceInfo.PlatformInformation?.HardwareIdentifier};" +
                               $"{deviceInfo.PlatformInformation?.ProjectReference};" +
                               $"{deviceInfo.PlatformInformation?.PlatformReference};" +
                               $"{deviceInfo.PlatformInformation?.BuildDate};" +
                               $"{deviceInfo.PlatformInformation?.BuildTime}");
            infoFile.Close();
        }

        /// <summary>
        /// Saves the configuration as JSON under a fixed name, so a second call for the same folder
        /// targets the same file.
        /// </summary>
        public void CreateRobotMeasurementConfigurationFile(RobotMeasurementConfiguration configuration)
        {
            var projectExportDirectoryInfo = new DirectoryInfo(projectExportPath);
            if (!projectExportDirectoryInfo.Exists)
            {
                projectExportDirectoryInfo.Create();
            }

            var filename = Path.Combine(projectExportDirectoryInfo.FullName, $"RobotMeasurement_Configuration.rmc");

            JsonHelper.Save(configuration, filename, true);
        }

        public void CreateRobotMeasurementTestResultFile(RobotMeasurementTestResult testResult)
        {
            var projectExportDirectoryInfo = new DirectoryInfo(projectExportPath);
            if (!projectExportDirectoryInfo.Exists)
            {
                projectExportDirectoryInfo.Create();
            }

            var filename = Path.Combine(projectExportDirectoryInfo.FullName, $"RobotMeasurement_TestResult.json");

            JsonHelper.Save(testResult, filename, true);
        }

        /// <summary>
        /// Creates the position file with its header on first use, then appends the position
        /// without ending the row; the caller closes the row.
        /// </summary>
        private void WriteRobotPositionInternal(Vector3D robotPosition, DateTime robotPositionTime)
        {
            if (!dataTextFiles.ContainsKey(RobotMeasurementDataFileType.RobotPositions))
            {
                var positionSaveDataFile = CreateFile(RobotMeasurementDataFileType.RobotPositions);
                positionSaveDataFile.Write("Timestamp;X;Y;Z;");
                positionSaveDataFile.WriteLine();
            }

            dataTextFiles[RobotMeasurementDataFileType.RobotPositions].Write(robotPositionTime.ToFileNameFriendlyString() + ";" + PositionToCSVString(robotPosition));
        }

        /// <summary>
        /// Encodes each coordinate as a whole number of tenths: rounded to one decimal, multiplied
        /// by 10 and truncated. Example: 12.34 becomes 12.3 and then 123. Math.Round on decimal
        /// rounds midpoints to even, so 0.25 becomes 0.2 and is written as 2.
        /// </summary>
        private string PositionToCSVString(Vector3D robotPositionTime)
        {
            return (Math.Truncate((Math.Round(Convert.ToDecimal(robotPositionTime.X), 1)) * 10))
                + ";"
                + (Math.Truncate((Math.Round(Convert.ToDecimal(robotPositionTime.Y), 1)) * 10))
                + ";"
                + (Math.Truncate((Math.Round(Convert.ToDecimal(robotPositionTime.Z), 1)) * 10))
                + ";";
        }

        /// <summary>
        /// The header is Timestamp followed by the data's CSV title. Line breaks are removed from
        /// the title and values so each stays on the current row, and the data's own time serves as
        /// its timestamp.
        /// </summary>
        private void WriteChannelData(RobotMeasurementSampleData data)
        {
            if (!dataTextFiles.ContainsKey(ChannelDataFormatTypeToRobotMeasurementDataFileType(data.Type)))
            {
                var saveDataFile = CreateFile(ChannelDataFormatTypeToRobotMeasurementDataFileType(data.Type));
                saveDataFile.Write($"Timestamp;");
                saveDataFile.Write(data.Data.ToCsvTitle().Replace(Environment.NewLine, ""));
                saveDataFile.WriteLine();
            }

            dataTextFiles[ChannelDataFormatTypeToRobotMeasurementDataFileType(data.Type)].Write(data.Data.ToCsv(data.Time.ToFileNameFriendlyString()).Replace(Environment.NewLine, ""));
        }

        /// <summary>
        /// Makes sure the folder exists, names the file after the enum value and registers it.
        /// Calling it twice for one type would make Dictionary.Add throw.
        /// </summary>
        private RobotMeasurementDataTextFile CreateFile(RobotMeasurementDataFileType type)
        {
            var projectExportDirectoryInfo = new DirectoryInfo(projectExportPath);
            if (!projectExportDirectoryInfo.Exists)
            {
                projectExportDirectoryInfo.Create();
            }

            var file = new RobotMeasurementDataTextFile();
            file.CreateFile(projectExportDirectoryInfo.FullName, type.ToString());

            dataTextFiles.Add(type, file);
            return file;
        }

        /// <summary>
        /// Object tracking data goes to the Detection file. Unknown throws NotSupportedException,
        /// and any other value throws ArgumentOutOfRangeException.
        /// </summary>
        private RobotMeasurementDataFileType ChannelDataFormatTypeToRobotMeasurementDataFileType(ChannelDataFormatType type)
        {
            switch (type)
            {
                case ChannelDataFormatType.Unknown:
                    throw new NotSupportedException("Unknown data type");
                case ChannelDataFormatType.Signals:
                    return RobotMeasurementDataFileType.Signals;
                case ChannelDataFormatType.ObjectTracking:
                    return RobotMeasurementDataFileType.Detection;
                case ChannelDataFormatType.Gestures:
                    return RobotMeasurementDataFileType.Gestures;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }
    }
}
