/*
 * Backs the robot measurement test section by mirroring the project item's TestConfiguration in
 * local fields and writing each edited value straight back into the model. On subscription it
 * hooks robot, device and configuration events and copies the configuration into its fields, and
 * later configuration changes reload them the same way. Running a test pushes every field to the
 * model, creates the test flow and a RobotMeasurementContext, and awaits the flow while a 250 ms
 * timer and progress events refresh progress, elapsed time and remaining time on the UI thread.
 * Jog, position-capture and manual-step commands call the robot and are gated on its connection
 * and on a busy flag.
 */
namespace Aldatro.Workbench.RobotTools.PresentationModel.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Timers;
    using System.Windows;
    using System.Windows.Input;
    using Aldatro.Common.IO.Json;
    using Aldatro.Common.Model;
    using Aldatro.Common.Model.Channels;
    using Aldatro.Common.PresentationModel.Assets;
    using Aldatro.Workbench.Framework.Model;
    using Aldatro.Workbench.Framework.Model.TestOperations;
    using Aldatro.Workbench.Framework.PresentationModel.ViewModels;
    using Aldatro.Workbench.RobotTools.Model.ProjectItems;
    using Aldatro.Workbench.RobotTools.Model.RobotMeasurement;
    using Vector3D = System.Windows.Media.Media3D.Vector3D;

    /// <summary>
    /// Exported to MEF with a NonShared creation policy, so every import gets its own instance,
    /// with its own timer and its own run state.
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.NonShared)]
    public class RobotMeasurementTestSectionViewModel : SectionViewModelBase<RobotMeasurementProjectItem>
    {
        /// <summary>
        /// Local copies of the configuration values. The property setters write them to
        /// Model.TestConfiguration and GetTestConfiguration refreshes them from it, so the fields
        /// and the model stay in step only through those two paths.
        /// </summary>
        private double robotOrigoX;
        private double robotOrigoY;
        private double robotOrigoZ;
        private double robotEndX;
        private double robotEndY;
        private double robotEndZ;
        private double stepSizeX;
        private double stepSizeY;
        private double stepSizeZ;
        private double zOffset;
        private int samplesPerCoordinate;
        private int timeout;
        private int maxNumberOfErrors;
        private int numberOfDontCareSamples;
        private bool robotOnly;
        private bool stopOnFirstFloatingSample;
        /// <summary>
        /// Raised around each robot call. CanGetRobotPositions reads it to disable the position,
        /// jog and update commands while a call is in flight.
        /// </summary>
        private bool isRobotBusy;
        private RobotMeasurementMode currentMode;
        private RobotMeasurementFloatingAlgorithm floatingAlgorithm;
        private RobotMeasurementTouchTriggerEvent touchTriggerEvent;
        /// <summary>
        /// Test flow of the latest run. It is kept after the run ends, so UpdateProgress can still
        /// read its Progress when a timer tick that was already queued arrives late.
        /// </summary>
        private ITestOperation testOperations;
        /// <summary>
        /// Non-null only while a test runs: OnRunTest creates it and sets it back to null at the
        /// end. CanRunTest, CanStopTest, ElapsedTime and the timer handler use this null check to
        /// tell whether a test is active.
        /// </summary>
        private RobotMeasurementContext context;

        public RobotMeasurementTestSectionViewModel()
            : base(null, null, "Test")
        {
            // Test-run commands are synchronous and robot I/O commands are async. Each can-execute
            // delegate depends on connection, busy and run state, and that state is re-evaluated
            // whenever the code calls UpdateCommands.
            this.RunTestCommand = 
                this.CreateCommand(this.OnRunTest, this.CanRunTest);
            this.PauseTestCommand =
                this.CreateCommand(this.OnPauseTest, this.CanPauseTest);
            this.StopTestCommand =
                this.CreateCommand(this.OnStopTest, this.CanStopTest);
            this.GetRobotStartPositionCommand =
                this.CreateAsyncCommand(this.OnGetRobotStartPosition, this.CanGetRobotPositions);
            this.GetRobotEndPositionCommand =
                this.CreateAsyncCommand(this.OnGetRobotStopPosition, this.CanGetRobotPositions);
            // The parameter is an axis and direction string from the view, such as "X+" or "Z-".
            // SetRobotPosition interprets it.
            this.SetRobotPositionCommand =
                this.CreateAsyncCommand<string>(this.OnSetRobotPosition, this.CanSetRobotPosition);
            this.UpdateCurrentRobotPositionCommand =
                this.CreateAsyncCommand(this.OnUpdateCurrentRobotPosition, this.CanGetRobotPositions);
            this.LoadManualStepsCommand =
                this.CreateAsyncCommand(this.OnLoadManualSteps);
            // Field initializers run before the constructor body, so testTimer is already created
            // here even though it is declared below.
            this.testTimer.Elapsed += this.OnTestTimerElapsed;
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, which is why
        /// OnTestTimerElapsed marshals its work to the UI thread. Only OnRunTest starts and stops
        /// it.
        /// </summary>
        private readonly Timer testTimer = 
            new Timer(250);
        /// <summary>
        /// Jog distance for each press. The target position is rounded to one decimal afterwards,
        /// so very small steps can vanish: 10.0 + 0.04 = 10.04 rounds back to 10.0.
        /// </summary>
        public double SetRobotPositionStepSize { get; set; } = 0.1;
        /// <summary>
        /// Replaced with context.Status text by OnTestStatusChanged.
        /// </summary>
        public string TestStatusText { get; private set; } = "Waiting";
        
        public ICommand RunTestCommand { get; private set; }
        public ICommand PauseTestCommand { get; private set; }
        public ICommand StopTestCommand { get; private set; }
        public ICommand GetRobotStartPositionCommand { get; private set; }
        public ICommand GetRobotEndPositionCommand { get; private set; }
        public ICommand SetRobotPositionCommand { get; private set; }
        public ICommand UpdateCurrentRobotPositionCommand { get; private set; }
        public ICommand LoadManualStepsCommand { get; private set; }

        /// <summary>
        /// Going through this setter refreshes the commands at once. OnRobotStatusChanged instead
        /// writes the field directly and then refreshes the commands itself.
        /// </summary>
        public bool IsRobotBusy
        {
            get
            {
                return this.isRobotBusy;
            }

            set
            {
                this.isRobotBusy = value;
                this.UpdateCommands();
            }
        }

        /// <summary>
        /// Copied from the test flow's Progress. RemainingTime's formula treats it as the fraction
        /// of the run already done, from 0 to 1.
        /// </summary>
        public double Progress { get; set; }
        /// <summary>
        /// Changed only by OnRobotPositionUpdated.
        /// </summary>
        public double RobotCurrentX { get; private set; }
        public double RobotCurrentY { get; private set; }
        public double RobotCurrentZ { get; private set; }

        public double RobotOrigoX
        {
            get
            {
                return this.robotOrigoX;
            }

            // Vector3D is a struct, so the whole origin is rebuilt from all three fields and
            // assigned as one value. The step counts are then recalculated from origin, end point
            // and step size.
            set
            {
                this.robotOrigoX = value;
                this.Model.TestConfiguration.RobotOrigo = 
                    new Vector3D(this.robotOrigoX, this.robotOrigoY, this.robotOrigoZ);
                this.UpdateNumberOfSteps();
            }
        }

        public double RobotOrigoY
        {
            get
            {
                return this.robotOrigoY;
            }

            set
            {
                this.robotOrigoY = value;
                this.Model.TestConfiguration.RobotOrigo =
                    new Vector3D(this.robotOrigoX, this.robotOrigoY, this.robotOrigoZ);
                this.UpdateNumberOfSteps();
            }
        }

        public double RobotOrigoZ
        {
            get
            {
                return this.robotOrigoZ;
            }

            set
            {
                this.robotOrigoZ = value;
                this.Model.TestConfiguration.RobotOrigo =
                    new Vector3D(this.robotOrigoX, this.robotOrigoY, this.robotOrigoZ);
                this.UpdateNumberOfSteps();
            }
        }

        public double RobotEndX
        {
            get
            {
                return this.robotEndX;
            }

            // Same pattern as the origin setters, applied to the end point.
            set
            {
                this.robotEndX = value;
                this.Model.TestConfiguration.RobotEndPoint =
                    new Vector3D(this.robotEndX, this.robotEndY, this.robotEndZ);
                this.UpdateNumberOfSteps();
            }
        }

        public double RobotEndY
        {
            get
            {
                return this.robotEndY;
            }

            set
            {
                this.robotEndY = value;
                this.Model.TestConfiguration.RobotEndPoint =
                    new Vector3D(this.robotEndX, this.robotEndY, this.robotEndZ);
                this.UpdateNumberOfSteps();
            }
        }

        public double RobotEndZ
        {
            get
            {
                return this.robotEndZ;
            }

            set
            {
                this.robotEndZ = value;
                this.Model.TestConfiguration.RobotEndPoint =
                    new Vector3D(this.robotEndX, this.robotEndY, this.robotEndZ);
                this.UpdateNumberOfSteps();
            }
        }

        public double StepSizeX
        {
            get
            {
                return this.stepSizeX;
            }

            // Same pattern, applied to the step size, which also changes the step counts.
            set
            {
                this.stepSizeX = value;
                this.Model.TestConfiguration.StepSize =
                    new Vector3D(this.stepSizeX, this.stepSizeY, this.stepSizeZ);
                this.UpdateNumberOfSteps();
            }
        }

        public double StepSizeY
        {
            get
            {
                return this.stepSizeY;
            }

            set
            {
                this.stepSizeY = value;
                this.Model.TestConfiguration.StepSize =
                    new Vector3D(this.stepSizeX, this.stepSizeY, this.stepSizeZ);
                this.UpdateNumberOfSteps();
            }
        }

        public double StepSizeZ
        {
            get
            {
                return this.stepSizeZ;
            }

            set
            {
                this.stepSizeZ = value;
                this.Model.TestConfiguration.StepSize =
                    new Vector3D(this.stepSizeX, this.stepSizeY, this.stepSizeZ);
                this.UpdateNumberOfSteps();
            }
        }

        /// <summary>
        /// Read-only views of counts that the model's CalculateNumberOfSteps computes. The view
        /// only sees new values through the notifications in UpdateNumberOfSteps.
        /// </summary>
        public double NumberOfStepsX
        {
            get
            {
                return this.Model.TestConfiguration.NumberOfSteps.X;
            }
        }

        public double NumberOfStepsY
        {
            get
            {
                return this.Model.TestConfiguration.NumberOfSteps.Y;
            }
        }

        public double NumberOfStepsZ
        {
            get
            {
                return this.Model.TestConfiguration.NumberOfSteps.Z;
            }
        }

        public int SamplesPerCoordinate
        {
            get
            {
                return this.samplesPerCoordinate;
            }

            // Written straight through to the model. Unlike the coordinate setters, this one does
            // not recalculate steps.
            set
            {
                this.samplesPerCoordinate = value;
                this.Model.TestConfiguration.SamplesPerCoordinate = 
                    this.samplesPerCoordinate;
            }
        }

        public int Timeout
        {
            get
            {
                return this.timeout;
            }

            set
            {
                this.timeout = value;
                this.Model.TestConfiguration.Timeout = this.timeout;
            }
        }

        public bool RobotOnly
        {
            get
            {
                return this.robotOnly;
            }

            // UpdateCommands must come after the model write, because CanRunTest reads
            // Model.TestConfiguration.RobotOnly to decide whether a missing device still allows a
            // run.
            set
            {
                this.robotOnly = value;
                this.Model.TestConfiguration.RobotOnly = this.robotOnly;
                this.UpdateCommands();
            }
        }

        public int MaxNumberOfErrors
        {
            get
            {
                return this.maxNumberOfErrors;
            }

            set
            {
                this.maxNumberOfErrors = value;
                this.Model.TestConfiguration.MaxNumberOfErrors = this.maxNumberOfErrors;
            }
        }

        public RobotMeasurementMode CurrentMode
        {
            get
            {
                return this.currentMode;
            }

            // Raises a notification for FloatingModeActive, which is derived from currentMode. It
            // does not notify CurrentMode itself, so callers such as OnLoadManualSteps raise that
            // notification themselves.
            set
            {
                this.currentMode = value;
                this.Model.TestConfiguration.Mode = this.currentMode;
                this.NotifyPropertyChanged(nameof(this.FloatingModeActive));
            }
        }

        public RobotMeasurementTouchTriggerEvent TouchTriggerEvent
        {
            get
            {
                return this.touchTriggerEvent;
            }

            set
            {
                this.touchTriggerEvent = value;
                this.Model.TestConfiguration.TouchTriggerEvent = this.touchTriggerEvent;
            }
        }

        /// <summary>
        /// Lists every value of the enum, for the view to offer as choices.
        /// </summary>
        public IEnumerable<RobotMeasurementFloatingAlgorithm> FloatingAlgorithms
        {
            get
            {
                return Enum.GetValues(typeof(RobotMeasurementFloatingAlgorithm)).Cast<RobotMeasurementFloatingAlgorithm>();
            }
        }

        public RobotMeasurementFloatingAlgorithm FloatingAlgorithm
        {
            get
            {
                return this.floatingAlgorithm;
            }

            set
            {
                this.floatingAlgorithm = value;
                this.Model.TestConfiguration.FloatingAlgorithm = this.floatingAlgorithm;
            }
        }

        public bool FloatingModeActive
        {
            get
            {
                return this.currentMode == RobotMeasurementMode.Floating;
            }
        }

        public bool StopOnFirstFloatingSample
        {
            get
            {
                return this.stopOnFirstFloatingSample;
            }

            set
            {
                this.stopOnFirstFloatingSample = value;
                this.Model.TestConfiguration.StopOnFirstFloatingSample = value;
            }
        }

        public double ZOffset
        {
            get
            {
                return this.zOffset;
            }

            set
            {
                this.zOffset = value;
                this.Model.TestConfiguration.ZOffset = value;
            }
        }

        public int NumberOfDontCareSamples
        {
            get
            {
                return this.numberOfDontCareSamples;
            }

            set
            {
                this.numberOfDontCareSamples = value;
                this.Model.TestConfiguration.NumberOfDontCareSamples = value;
            }
        }

        public IEnumerable<RobotMeasurementTouchTriggerEvent> TouchTriggerEvents
        {
            get
            {
                return Enum.GetValues(typeof(RobotMeasurementTouchTriggerEvent))
                    .Cast<RobotMeasurementTouchTriggerEvent>();
            }
        }

        public IEnumerable<RobotMeasurementMode> Modes
        {
            get
            {
                return Enum.GetValues(typeof(RobotMeasurementMode))
                    .Cast<RobotMeasurementMode>();
            }
        }

        /// <summary>
        /// Returns 0 when either the configuration or its step list is null. Count() enumerates the
        /// sequence again on each read.
        /// </summary>
        public int NumberOfManualSteps
        {
            get
            {
                return this.Model.TestConfiguration?.ManualMeasurementSteps?.Count() ?? 0;
            }
        }

        public string TestInformation { get; set; }

        public Uri PlayIconUri
        {
            get
            {
                return StandardIcons.PlayUri;
            }
        }

        public Uri StopIconUri
        {
            get
            {
                return StandardIcons.StopUri;
            }
        }

        public Uri PauseIconUri
        {
            get
            {
                return StandardIcons.PauseUri;
            }
        }

        /// <summary>
        /// The "hh" format shows only the hours component of the TimeSpan, without days. For
        /// example, 3725 s gives "Elapsed time: 01:02:05".
        /// </summary>
        public string ElapsedTime
        {
            get
            {
                if (this.context?.StartTime != null)
                {
                    var totalSeconds =
                        (DateTime.Now - this.context.StartTime).TotalSeconds;
                    return "Elapsed time: " + TimeSpan.FromSeconds(totalSeconds).ToString(@"hh\:mm\:ss");
                }

                return "Elapsed time: " + TimeSpan.FromSeconds(0.0).ToString(@"hh\:mm\:ss");
            }
        }

        /// <summary>
        /// Estimates the total run time as elapsed / Progress and keeps the (1 − Progress) share
        /// still to come. For example, 60 s elapsed at Progress 0.25 gives 60 × 4 × 0.75 = 180 s,
        /// shown as "00:03:00". Zero progress is excluded because the division would give infinity,
        /// which TimeSpan.FromSeconds rejects. A completed run shows zero.
        /// </summary>
        public string RemainingTime
        {
            get
            {
                if (this.context?.StartTime != null && this.Progress != 0.0 &&
                    this.context.Status != TestStatus.Completed)
                {
                    var totalSeconds =
                        ((DateTime.Now - this.context.StartTime).TotalSeconds *
                        (1.0 / this.Progress)) * (1.0 - this.Progress);
                    return "Remaining Time: " + TimeSpan.FromSeconds(totalSeconds).ToString(@"hh\:mm\:ss");
                }

                return "Remaining Time: " + TimeSpan.FromSeconds(0.0).ToString(@"hh\:mm\:ss");
            }
        }

        /// <summary>
        /// The base subscription runs first. The handlers are attached next, and then the fields
        /// are loaded from the current configuration, so the view opens with the model's values.
        /// </summary>
        protected override void OnSubscribeToModel()
        {
            base.OnSubscribeToModel();

            this.Model.RobotConnected += this.OnRobotStatusChanged;
            this.Model.RobotDisconnected += this.OnRobotStatusChanged;
            this.Model.RobotPositionUpdated += this.OnRobotPositionUpdated;
            this.Model.ZForceGadgetStatusChanged += this.OnZForceGadgetStatusChanged;
            this.Model.TestConfigurationChanged += this.OnTestConfigurationChanged;

            this.GetTestConfiguration();
        }

        /// <summary>
        /// Mirrors OnSubscribeToModel in reverse order: the handlers are detached first and the
        /// base unsubscription runs last.
        /// </summary>
        protected override void OnUnsubscribeFromModel()
        {
            this.Model.RobotConnected -= this.OnRobotStatusChanged;
            this.Model.RobotDisconnected -= this.OnRobotStatusChanged;
            this.Model.RobotPositionUpdated -= this.OnRobotPositionUpdated;
            this.Model.ZForceGadgetStatusChanged -= this.OnZForceGadgetStatusChanged;
            this.Model.TestConfigurationChanged -= this.OnTestConfigurationChanged;
            base.OnUnsubscribeFromModel();
        }

        /// <summary>
        /// Connecting or disconnecting clears the busy flag, so a flag left set by an earlier call
        /// cannot keep the position commands disabled. The refresh then re-evaluates every
        /// connection-dependent can-execute.
        /// </summary>
        private void OnRobotStatusChanged(object sender, EventArgs e)
        {
            this.isRobotBusy = false;
            this.UpdateCommands();
        }

        /// <summary>
        /// Notifications are raised only after all three coordinates are set, so the view never
        /// shows a mix of old and new axes.
        /// </summary>
        private void OnRobotPositionUpdated(object sender, Vector3D e)
        {
            this.RobotCurrentX = e.X;
            this.RobotCurrentY = e.Y;
            this.RobotCurrentZ = e.Z;
            this.NotifyPropertyChanged(nameof(this.RobotCurrentX));
            this.NotifyPropertyChanged(nameof(this.RobotCurrentY));
            this.NotifyPropertyChanged(nameof(this.RobotCurrentZ));
        }

        /// <summary>
        /// Only re-evaluates command availability; it changes no state.
        /// </summary>
        private void OnZForceGadgetStatusChanged(object sender, EventArgs e)
        {
            this.UpdateCommands();
        }

        /// <summary>
        /// The configuration is reloaded first, and then the steps are recomputed, because origin,
        /// end point or step size may have changed.
        /// </summary>
        private void OnTestConfigurationChanged(object sender, EventArgs e)
        {
            this.GetTestConfiguration();
            this.UpdateNumberOfSteps();
        }

        /// <summary>
        /// Writes the backing fields rather than the properties, so a reload neither writes back to
        /// the model nor recalculates steps once per axis. A single NotifyAllPropertiesChanged then
        /// refreshes the whole view. The model's Timeout is cast to int on the way in.
        /// </summary>
        private void GetTestConfiguration()
        {
            this.robotOrigoX = 
                this.Model.TestConfiguration.RobotOrigo.X;
            this.robotOrigoY =
                this.Model.TestConfiguration.RobotOrigo.Y;
            this.robotOrigoZ =
                this.Model.TestConfiguration.RobotOrigo.Z;

            this.robotEndX =
                this.Model.TestConfiguration.RobotEndPoint.X;
            this.robotEndY =
                this.Model.TestConfiguration.RobotEndPoint.Y;
            this.robotEndZ =
                this.Model.TestConfiguration.RobotEndPoint.Z;            

            this.stepSizeX =
                this.Model.TestConfiguration.StepSize.X;
            this.stepSizeY =
                this.Model.TestConfiguration.StepSize.Y;
            this.stepSizeZ =
                this.Model.TestConfiguration.StepSize.Z;

            this.samplesPerCoordinate =
                this.Model.TestConfiguration.SamplesPerCoordinate;

            this.robotOnly =
                this.Model.TestConfiguration.RobotOnly;
            
            this.timeout =
                (int)this.Model.TestConfiguration.Timeout;

            this.currentMode =
                this.Model.TestConfiguration.Mode;
            this.touchTriggerEvent =
                this.Model.TestConfiguration.TouchTriggerEvent;
            this.stopOnFirstFloatingSample =
                this.Model.TestConfiguration.StopOnFirstFloatingSample;
            this.maxNumberOfErrors =
                this.Model.TestConfiguration.MaxNumberOfErrors;

            this.floatingAlgorithm =
                this.Model.TestConfiguration.FloatingAlgorithm;
            this.zOffset =
                this.Model.TestConfiguration.ZOffset;
            this.numberOfDontCareSamples =
                this.Model.TestConfiguration.NumberOfDontCareSamples;

            // Notify view
            this.NotifyAllPropertiesChanged();
        }

        /// <summary>
        /// Pushes every local field into the model in one pass. OnRunTest calls it before creating
        /// the test flow.
        /// </summary>
        private void SetTestConfiguration()
        {
            this.Model.TestConfiguration.RobotOrigo =
                new Vector3D(this.robotOrigoX, this.robotOrigoY, this.robotOrigoZ);

            this.Model.TestConfiguration.RobotEndPoint =
                new Vector3D(this.robotEndX, this.robotEndY, this.robotEndZ);

            this.Model.TestConfiguration.StepSize =
                new Vector3D(this.stepSizeX, this.stepSizeY, this.stepSizeZ);
            
            this.Model.TestConfiguration.SamplesPerCoordinate =
                this.samplesPerCoordinate;

            this.Model.TestConfiguration.RobotOnly =
                this.robotOnly;

            this.Model.TestConfiguration.Timeout =
                this.timeout;

            this.Model.TestConfiguration.Mode =
                this.currentMode;

            // In robot-only mode the data types are left as they are and GetDataTypes is not
            // called, so channels with unsupported types cannot block a robot-only run.
            if (!this.RobotOnly)
            {
                this.Model.TestConfiguration.DataTypes = this.GetDataTypes();
            }

            this.Model.TestConfiguration.TouchTriggerEvent =
                this.touchTriggerEvent;
            this.Model.TestConfiguration.StopOnFirstFloatingSample =
                this.stopOnFirstFloatingSample;
            this.Model.TestConfiguration.MaxNumberOfErrors =
                this.maxNumberOfErrors;

            this.Model.TestConfiguration.FloatingAlgorithm =
                this.floatingAlgorithm;
            this.Model.TestConfiguration.ZOffset =
                this.zOffset;
            this.Model.TestConfiguration.NumberOfDontCareSamples =
                this.numberOfDontCareSamples;
        }

        /// <summary>
        /// Builds one format entry for each virtual source channel, in channel order: String → Xml,
        /// HexString → Binary, Int32 → Normal. Channels [Int32, String] give [Normal, Xml]. A
        /// channel with no data type, or with any other type, throws NotSupportedException. That
        /// exception leaves SetTestConfiguration and OnRunTest before the flow is created.
        /// </summary>
        private IEnumerable<ChannelDataFormatType> GetDataTypes()
        {
            var dataTypes =
                new List<ChannelDataFormatType>();
            foreach (var dataType in this.Model.VirtualChannelsComponent.GetVirtualSourceChannels()
                .Select(c => c.DataType))
            {
                if (dataType.HasValue)
                {
                    switch (dataType.Value)
                    {
                        case ChannelDataType.String:
                            dataTypes.Add(ChannelDataFormatType.Xml);
                            // continue skips the throw below. Only the three mapped cases reach it
                            // this way.
                            continue;
                        case ChannelDataType.HexString:
                            dataTypes.Add(ChannelDataFormatType.Binary);
                            continue;
                        case ChannelDataType.Int32:
                            dataTypes.Add(ChannelDataFormatType.Normal);
                            continue;
                    }
                }

                throw new NotSupportedException("Channel data type not supported.");
            }
            
            return dataTypes;
        }

        /// <summary>
        /// Runs one test from setup to cleanup. Order matters here: the configuration is pushed
        /// before the flow is created, and the context takes MaxNumberOfErrors from the
        /// configuration after that push.
        /// </summary>
        private async void OnRunTest()
        {
            this.SetTestConfiguration();
            this.Model.SetDeviceModeToChannelModeExclusive(false);
            this.testOperations = 
                this.Model.RobotMeasurementTest
                    .CreateTestFlow();
            this.Model.RobotMeasurementTest.Result.TestInformation = this.TestInformation;

            // The timer starts before the context exists. Until then its handler only updates
            // progress and skips the time displays.
            this.testTimer.Start();
            this.context = 
                new RobotMeasurementContext(
                    this.Model.Robot, 
                    this.Model.VirtualChannelsComponent,
                    this.Model.Project.GetLocalDirectoryInfo(@"user\exports\").FullName,
                    this.Model.TestConfiguration.MaxNumberOfErrors);
            this.context.StatusChanged += this.OnTestStatusChanged;
            this.context.ErrorOccurred += this.OnErrorOccurred;
            this.testOperations.ProgressChanged += this.OnProgressChanged;
            // The context is now non-null, so this refresh disables Run and enables Stop before
            // the flow starts.
            this.UpdateCommands();            
            this.IsRobotBusy = true;                
            // OnStopTest does nothing but set the context status to Aborted. The flow's own
            // handling of that status decides when this await completes.
            await this.testOperations.PerformAsync(this.context);
            this.IsRobotBusy = false;

            // After the timer stops, RemainingTime is notified once more. With a Completed status
            // it then shows zero.
            this.testTimer.Stop();
            this.NotifyPropertyChanged(nameof(this.RemainingTime));
            if (this.context.Status == TestStatus.Completed)
            {
                // The data folder is opened only for a run that reached Completed, not for one
                // that was aborted.
                this.context.OpenMeasurementDataFolder();                    
            }

            // A failure here is written to the console, and the cleanup below still runs.
            try
            {
                this.Model.Robot.ReleaseServoAsync();
            }
            catch (Exception e)
            {
                Console.WriteLine(@"Exception in RobotMeasurementTestSectionViewModel.OnRunTest:" + e);
            }

            // Handlers are detached from this run's context and flow. Setting the context to null
            // then lets CanRunTest enable Run again and CanStopTest disable Stop.
            this.context.StatusChanged -= this.OnTestStatusChanged;
            this.context.ErrorOccurred -= this.OnErrorOccurred;
            this.testOperations.ProgressChanged -= this.OnProgressChanged;
            this.context = null;                
            this.UpdateCommands();
        }

        /// <summary>
        /// The text is updated on whichever thread raised the event. Only the change notification
        /// is marshalled to the UI thread.
        /// </summary>
        private void OnTestStatusChanged(object sender, EventArgs e)
        {
            this.TestStatusText = 
                this.context.Status.ToString();

            this.InvokeOnUIThread(() =>
            {
                this.NotifyPropertyChanged(nameof(this.TestStatusText));
            });
        }

        /// <summary>
        /// Each error event shows its own warning dialog with the reason from the event args.
        /// </summary>
        private void OnErrorOccurred(object sender, ErrorOccurredEventArgs e)
        {
            this.InvokeOnUIThread(async () =>
            {
                await this.DialogServices.ShowOkMessageBox("Error", e.Reason,
                    MessageBoxImage.Warning);
            });
        }

        /// <summary>
        /// The returned position is not used here. The displayed current position changes only
        /// through OnRobotPositionUpdated.
        /// </summary>
        private async Task OnUpdateCurrentRobotPosition()
        {
            this.IsRobotBusy = true;
            await this.Model.Robot.GetPositionAsync(false);
            this.IsRobotBusy = false;
        }

        /// <summary>
        /// Progress is refreshed on every tick. The context check stops the time displays from
        /// updating when a tick arrives after the run has cleared its context.
        /// </summary>
        private void OnTestTimerElapsed(object sender, ElapsedEventArgs e)
        {
            this.InvokeOnUIThread(() =>
            {
                this.UpdateProgress();
                if (this.context == null)
                {
                    return;
                }

                this.NotifyPropertyChanged(nameof(this.ElapsedTime));
                this.NotifyPropertyChanged(nameof(this.RemainingTime));
            });
        }

        private void OnProgressChanged(object sender, EventArgs e)
        {
            this.InvokeOnUIThread(() =>
            {
                this.UpdateProgress();
            });
        }

        /// <summary>
        /// Reads testOperations, so it relies on OnRunTest having created a flow. Both callers only
        /// run after that point.
        /// </summary>
        private void UpdateProgress()
        {
            this.Progress =
                 this.testOperations.Progress;
            this.NotifyPropertyChanged(nameof(this.Progress));
        }

        /// <summary>
        /// Allows a run when the robot is connected, no test is active, and either the device is
        /// connected or robot-only mode is set. For example, with the robot connected, no device
        /// and RobotOnly false, it returns false.
        /// </summary>
        private bool CanRunTest()
        {
            return (this.Model.IsRobotConnected && this.context == null &&
                this.Model.IsDeviceConnected) ||
                (this.Model.IsRobotConnected && this.context == null &&
                this.Model.TestConfiguration.RobotOnly);
        }

        /// <summary>
        /// Only changes the context status. CanStopTest enables this command only while a context
        /// exists.
        /// </summary>
        private void OnStopTest()
        {
            this.context.Status = TestStatus.Aborted;
        }

        private bool CanStopTest()
        {
            return this.Model.IsRobotConnected && this.context != null;
        }

        private void OnPauseTest()
        {
        }

        private bool CanPauseTest()
        {
            return true;
        }

        /// <summary>
        /// The model recomputes the counts, and the three read-only properties then raise
        /// notifications so the view shows the new values.
        /// </summary>
        private void UpdateNumberOfSteps()
        {
            this.Model.TestConfiguration.CalculateNumberOfSteps();
            this.NotifyPropertyChanged(nameof(this.NumberOfStepsX));
            this.NotifyPropertyChanged(nameof(this.NumberOfStepsY));
            this.NotifyPropertyChanged(nameof(this.NumberOfStepsZ));
        }

        private bool CanSetRobotPosition(string param)
        {
            return this.CanGetRobotPositions();
        }

        /// <summary>
        /// Moves the robot by one jog step along a single axis. An unknown parameter returns
        /// without moving the robot.
        /// </summary>
        private async Task SetRobotPosition(string param)
        {
            var step = new Vector3D(0, 0, 0);
            switch (param)
            {
                case "X-":
                    step.X = -this.SetRobotPositionStepSize;
                    break;

                case "X+":
                    step.X = this.SetRobotPositionStepSize;
                    break;

                case "Y-":
                    step.Y = -this.SetRobotPositionStepSize;
                    break;

                case "Y+":
                    step.Y = this.SetRobotPositionStepSize;
                    break;

                case "Z-":
                    step.Z = -this.SetRobotPositionStepSize;
                    break;

                case "Z+":
                    step.Z = this.SetRobotPositionStepSize;
                    break;

                default:
                    return;
            }

            // The step is added to a fresh position read from the robot rather than to
            // RobotCurrentX/Y/Z. The result is then rounded to one decimal, so X+ from 123.46 with
            // a 0.1 step targets 123.56, which becomes 123.6.
            var currentPosition = 
                await this.Model.Robot.GetPositionAsync(false);
            currentPosition += step;

            // Round to one decimal
            currentPosition.X = Math.Round(currentPosition.X, 1);
            currentPosition.Y = Math.Round(currentPosition.Y, 1);
            currentPosition.Z = Math.Round(currentPosition.Z, 1);

            // X and Y must stay within 0..400 and Z within 0..100. A target outside this range
            // gets a warning dialog and the robot is not moved.
            if (currentPosition.X < 0 || currentPosition.X > 400 ||
                currentPosition.Y < 0 || currentPosition.Y > 400 ||
                currentPosition.Z < 0 || currentPosition.Z > 100)
            {
                await this.DialogServices.ShowOkMessageBox("Warning", "Out of bounds.",
                    MessageBoxImage.Warning);
                return;
            }

            await this.Model.Robot.SetPositionAsync(
                currentPosition, false);
        }

        /// <summary>
        /// The busy flag is set around the move so that the jog and position commands are disabled
        /// while it runs.
        /// </summary>
        private async Task OnSetRobotPosition(string param)
        {
            this.IsRobotBusy = true;
            await this.SetRobotPosition(param);
            this.IsRobotBusy = false;
        }

        /// <summary>
        /// X and Y go into the fields directly, while Z goes through the property. The RobotOrigoZ
        /// setter builds the origin from all three fields, so a single model write and a single
        /// step recalculation cover every axis. The X and Y notifications are raised explicitly
        /// afterwards.
        /// </summary>
        private async Task OnGetRobotStartPosition()
        {
            this.IsRobotBusy = true;
            var position = await this.Model.Robot.GetPositionAsync(true);
            this.IsRobotBusy = false;

            this.robotOrigoX = position.X;
            this.robotOrigoY = position.Y;
            this.RobotOrigoZ = position.Z;

            this.NotifyPropertyChanged(nameof(this.RobotOrigoX));
            this.NotifyPropertyChanged(nameof(this.RobotOrigoY));
            this.NotifyPropertyChanged(nameof(this.RobotOrigoZ));
        }

        /// <summary>
        /// Same field-then-property trick as OnGetRobotStartPosition, applied to the end point.
        /// </summary>
        private async Task OnGetRobotStopPosition()
        {
            this.IsRobotBusy = true;
            var position = await this.Model.Robot.GetPositionAsync(true);
            this.IsRobotBusy = false;

            this.robotEndX = position.X;
            this.robotEndY = position.Y;
            this.RobotEndZ = position.Z;

            this.NotifyPropertyChanged(nameof(this.RobotEndX));
            this.NotifyPropertyChanged(nameof(this.RobotEndY));
            this.NotifyPropertyChanged(nameof(this.RobotEndZ));
        }

        /// <summary>
        /// CanSetRobotPosition reuses this check as well, so jogging follows the same rule.
        /// </summary>
        private bool CanGetRobotPositions()
        {
            return this.Model.IsRobotConnected && !this.isRobotBusy;
        }

        /// <summary>
        /// Loads a JSON list of steps from an .rmp file. A cancelled dialog returns a null name and
        /// changes nothing. An empty list shows a warning and leaves the configuration unchanged.
        /// On success the steps are stored and the mode is switched to Manual.
        /// </summary>
        private async Task OnLoadManualSteps()
        {
            var fileName = await this.DialogServices.ShowOpenFileDialog("RMP|*.rmp", "robot-steps");

            if (fileName == null)
            {
                return;
            }

            var steps = 
                JsonHelper.Load<IEnumerable<RobotMeasurementStep>>(fileName);

            if (!steps.Any())
            {
                await this.DialogServices.ShowOkMessageBox(
                    "Error", "No steps or incorrect formatting.",
                    MessageBoxImage.Warning);
                return;
            }

            this.Model.TestConfiguration.ManualMeasurementSteps = steps;
            // Going through the property also writes Mode to the model and notifies
            // FloatingModeActive. CurrentMode and NumberOfManualSteps are notified explicitly
            // below.
            this.CurrentMode = RobotMeasurementMode.Manual;
            this.NotifyPropertyChanged(nameof(this.CurrentMode));
            this.NotifyPropertyChanged(nameof(this.NumberOfManualSteps));
        }
    }
}
