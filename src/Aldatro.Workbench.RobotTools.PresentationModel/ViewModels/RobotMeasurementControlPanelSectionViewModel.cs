/*
 * Provides a control-panel section for a robot measurement project item. The user picks a serial
 * port, connects to or disconnects from the robot, releases its servo arm, and loads or saves the
 * measurement configuration as JSON. Commands are created once in the constructor and hand their
 * work to the model. Model events for robot connection and gadget status only refresh which
 * commands are enabled. Changing the selected port disconnects the robot, so a new port needs an
 * explicit connect.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Aldatro.Common.IO;
using Aldatro.Common.IO.Json;
using Aldatro.Common.PresentationModel.ViewModels;
using Aldatro.Workbench.Framework.PresentationModel.ViewModels;
using Aldatro.Workbench.RobotTools.Model.ProjectItems;
using Aldatro.Workbench.RobotTools.Model.RobotMeasurement;

namespace Aldatro.Workbench.RobotTools.PresentationModel.ViewModels
{
    /// <summary>
    /// NonShared makes MEF create a new instance for each import, so each section keeps its own
    /// selected port and model subscriptions.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class RobotMeasurementControlPanelSectionViewModel : VirtualChannelsControlPanelSectionViewModelBase<RobotMeasurementProjectItem>
    {
        private SelectableOption<SerialPortInfo> robotPortOption;

        public RobotMeasurementControlPanelSectionViewModel()
        {
            ConnectRobotCommand = CreateAsyncCommand(OnConnectToRobot, null);
            DisconnectRobotCommand = CreateCommand(OnDisconnectFromRobot, null);
            // Release is enabled only while the robot is connected; UpdateCommands re-evaluates
            // this after connects, disconnects and model status events.
            ReleaseRobotServoCommand = CreateAsyncCommand(OnReleaseRobotServo, CanReleaseRobotServo);
            LoadConfigurationCommand = CreateAsyncCommand(OnLoadConfiguraton, null);
            SaveConfigurationCommand = CreateAsyncCommand(OnSaveConfiguration, null);
        }


        /// <summary>
        /// Read straight from the model and not stored here, so changes are raised by hand with
        /// NotifyPropertyChanged after connect and disconnect.
        /// </summary>
        public bool IsRobotConnected => Model.IsRobotConnected;

        public ICommand ConnectRobotCommand { get; private set; }

        public ICommand DisconnectRobotCommand { get; private set; }

        public ICommand ReleaseRobotServoCommand { get; private set; }

        public ICommand LoadConfigurationCommand { get; private set; }

        public ICommand SaveConfigurationCommand { get; private set; }


        /// <summary>
        /// The choices come from RobotPortOptionsProvider, and validation is switched off for this
        /// property.
        /// </summary>
        [PresentableProperty("Robot Port", 1, "", IsValidatable = false, Options = typeof(RobotPortOptionsProvider))]
        public SelectableOption<SerialPortInfo> RobotPort
        {
            get { return robotPortOption; }
            set { SetPropertyBackingField(ref robotPortOption, value, OnRobotPortChanged); }
        }


        protected override void OnSubscribeToModel()
        {
            base.OnSubscribeToModel();

            // Connect and disconnect share one handler because both only need to refresh command
            // states.
            Model.RobotConnected += OnRobotStatusChanged;
            Model.RobotDisconnected += OnRobotStatusChanged;
            Model.ZForceGadgetStatusChanged += OnZForceGadgetStatusChanged;
        }

        protected override void OnUnsubscribeFromModel()
        {
            Model.RobotConnected -= OnRobotStatusChanged;
            Model.RobotDisconnected -= OnRobotStatusChanged;
            Model.ZForceGadgetStatusChanged -= OnZForceGadgetStatusChanged;

            base.OnUnsubscribeFromModel();
        }

        private void OnRobotStatusChanged(object sender, EventArgs e)
        {
            UpdateCommands();
        }

        private void OnZForceGadgetStatusChanged(object sender, EventArgs e)
        {
            UpdateCommands();
        }


        private void OnRobotPortChanged()
        {
            // Picking another port drops the current connection instead of moving it, and the user
            // must connect again on the new port.
            OnDisconnectFromRobot();
        }


        private async Task OnConnectToRobot()
        {
            // Without a selected port that has a name, connecting quietly does nothing and shows
            // no message.
            if (RobotPort?.Value?.Name == null)
            {
                return;
            }

            if (!Model.ConnectToRobot(RobotPort.Value.Name))
            {
                await DialogServices.ShowOkMessageBox("Error", "Failed to connect to robot!", MessageBoxImage.Exclamation);
            }

            // These run after a failed connect too, so the view and commands always match what the
            // model reports.
            NotifyPropertyChanged(nameof(IsRobotConnected));
            UpdateCommands();
        }

        private async Task OnReleaseRobotServo()
        {
            if (!await Model.ReleaseRobotServoArm())
            {
                await DialogServices.ShowOkMessageBox("Error", "Failed to release servo arm!", MessageBoxImage.Exclamation);
            }
        }

        private bool CanReleaseRobotServo()
        {
            return IsRobotConnected;
        }

        private void OnDisconnectFromRobot()
        {
            Model.DisconnectFromRobot();

            NotifyPropertyChanged(nameof(IsRobotConnected));
            UpdateCommands();
        }

        private async Task OnLoadConfiguraton()
        {
            var fileName = await DialogServices.ShowOpenFileDialog("RMC|*.rmc", "robot-measurement-configuration", null, null);

            // A null file name means the dialog was cancelled, and the current configuration stays
            // as it is.
            if (fileName == null)
            {
                return;
            }

            // A fresh configuration is filled from the file and then assigned, so it replaces the
            // model's configuration as a whole instead of merging into it.
            var configuration = new RobotMeasurementConfiguration();
            JsonHelper.LoadInto(fileName, configuration);

            Model.TestConfiguration = configuration;
        }

        private async Task OnSaveConfiguration()
        {
            var fileName = await DialogServices.ShowSaveFileDialog("RMC|*.rmc", "robot-measurement-configuration", null, null);

            if (fileName == null)
            {
                return;
            }

            JsonHelper.Save(Model.TestConfiguration, fileName, true);
        }


        private class RobotPortOptionsProvider : PresentableOptionsProviderBase<RobotMeasurementControlPanelSectionViewModel>
        {
            protected override IEnumerable<object> GetOptions()
            {
                // The port list is copied once with ToList before each port is wrapped as an
                // option captioned "Caption (Name)". For example, a port with caption "USB Serial"
                // and name "COM3" is shown as "USB Serial (COM3)".
                return ViewModel.Model.RobotManager.GetRobotPortInfos().ToList().Select(p => new SelectableOption<SerialPortInfo>($"{p.Caption} ({p.Name})", p));
            }
        }
    }
}
