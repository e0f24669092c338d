using System.Collections.Generic;
using Aldatro.Common.IO.Json;

namespace Aldatro.Workbench.ProductionTools.Model
{
    /// <summary>
    ///   The configuration of an air sensor production test, in the sections of its configuration dialog.
    ///   Lists start empty (a configuration read from a file fills them); <see cref="CreateDefault" /> gives the first one of a station.
    ///   Passwords are kept AES-encrypted (<see cref="AirSensorProductionTestCryptographyHelper" />).
    /// </summary>
    public class AirSensorProductionConfiguration
    {
        /// <summary>
        /// Title of the single threshold that CreateDefault adds.
        /// </summary>
        public const string DefaultThresholdTitle = "Default Fallback";

        public General GeneralConfiguration { get; set; } = new General();

        public Firmware FirmwareConfiguration { get; set; } = new Firmware();

        public SerialNumbers SerialNumbersConfiguration { get; set; } = new SerialNumbers();

        public ArticleNumbers ArticleNumbersConfiguration { get; set; } = new ArticleNumbers();

        public ExternalSignaling ExternalSignalingConfiguration { get; set; } = new ExternalSignaling();

        public LabelPrinter LabelPrinterConfiguration { get; set; } = new LabelPrinter();

        public TestResultData TestResultDataConfiguration { get; set; } = new TestResultData();

        public Database DatabaseConfiguration { get; set; } = new Database();

        public AbbWebInterface AbbWebInterfaceConfiguration { get; set; } = new AbbWebInterface();

        public CustomInputData CustomInputDataConfiguration { get; set; } = new CustomInputData();

        /// <summary>
        /// A plain new configuration has no thresholds. This one has a single threshold with the
        /// default limits, so an operator always has one to choose.
        /// </summary>
        public static AirSensorProductionConfiguration CreateDefault()
        {
            var configuration = new AirSensorProductionConfiguration();
            configuration.GeneralConfiguration.TestThresholds.Add(new TestThreshold { Title = DefaultThresholdTitle });
            return configuration;
        }

        public AirSensorProductionConfiguration DeepCopy()
        {
            return JsonHelper.CloneThroughJson(this);
        }

        public class General
        {
            /// <summary>
            /// A new station starts as 1.
            /// </summary>
            public int StationID { get; set; } = 1;

            public string BuildConfigTitle { get; set; } = "Default";

            public bool FirmwareFlasherEnabled { get; set; }

            public bool LensAdjustmentsEnabled { get; set; }

            /// <summary>
            ///   Gets or sets the named thresholds an operator chooses from for a session.
            /// </summary>
            public List<TestThreshold> TestThresholds { get; set; } = new List<TestThreshold>();
        }

        /// <summary>
        ///   The limits of one test: touches must stay within <see cref="TouchTestThreshold" /> of their mean line
        ///   (<see cref="TouchTestEdgeThreshold" /> within <see cref="TouchTestEdgeDistance" /> of either end), and every
        ///   hotspot signal must reach <see cref="SignalTestThreshold" />.
        /// </summary>
        public class TestThreshold
        {
            public string Title { get; set; }

            /// <summary>
            /// Defaults: a touch 8 away from its mean line fails mid-line (limit 5). It passes
            /// within 10 of either end (edge limit 10).
            /// </summary>
            public double TouchTestThreshold { get; set; } = 5;

            public double TouchTestEdgeThreshold { get; set; } = 10;

            public double TouchTestEdgeDistance { get; set; } = 10;

            /// <summary>
            /// A hotspot signal of 199 fails and 200 passes.
            /// </summary>
            public int SignalTestThreshold { get; set; } = 200;
        }

        public class Firmware
        {
            public bool RestrictFirmwareTypeEnabled { get; set; }

            /// <summary>
            /// Starts empty until sizes are added.
            /// </summary>
            public List<int> SensorSizes { get; set; } = new List<int>();
        }

        public class SerialNumbers
        {
            public bool EndCapSerialNumberEnabled { get; set; }

            public bool FrontLightGuideLotNumberEnabled { get; set; }

            public bool ChassiLotNumberEnabled { get; set; }

            public bool ProductSerialNumberEnabled { get; set; }

            public ProductSerialNumberFormat ProductSerialNumberFormat { get; set; }
        }

        public class ArticleNumbers
        {
            public bool Enabled { get; set; }

            public List<AirSensorProductionArticleNumber> AirSensorProductionArticleNumbers { get; set; } = new List<AirSensorProductionArticleNumber>();
        }

        /// <summary>
        ///   The NI-DAQmx card that gives the start, passed and failed pulses (<see cref="AirSensorProductionTestExternalSignalHandler" />).
        /// </summary>
        public class ExternalSignaling
        {
            public bool Enabled { get; set; }

            public string ProductType { get; set; }

            public string DeviceId { get; set; }

            public string PassedSignalChannelId { get; set; }

            public string FailedSignalChannelId { get; set; }

            public string StartSignalChannelId { get; set; }

            public int SendSignalDelay { get; set; } = 10;

            public int SendSignalDuration { get; set; } = 500;
        }

        public class LabelPrinter
        {
            public bool Enabled { get; set; }
        }

        public class TestResultData
        {
            /// <summary>
            /// Null until a password is set. When set, it is kept encrypted, never as plain text.
            /// </summary>
            public byte[] UserPassword { get; set; }
        }

        public class Database
        {
            public byte[] UserPassword { get; set; }

            public string InsertCommand { get; set; } = "INSERT INTO ProductionTestResults VALUES (@param1, @param2, @param3, @param4, @param5, @param6, @param7, @param8, @param9, @param10, @param11, @param12, @param13)";
        }

        public class AbbWebInterface
        {
            public byte[] UserPassword { get; set; }
        }

        public class CustomInputData
        {
            public bool Enabled { get; set; }

            /// <summary>
            /// Both lists start empty, not null.
            /// </summary>
            public List<string> Headers { get; set; } = new List<string>();

            public List<AirSensorProductionCustomInputDataRow> Rows { get; set; } = new List<AirSensorProductionCustomInputDataRow>();
        }
    }
}
