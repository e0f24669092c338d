/*
 * Wraps a robot measurement session as a project item: it connects a robot through a RobotManager,
 * relays the robot's connection and position events, and holds a RobotMeasurementTest whose
 * configuration is saved with the project. A VirtualChannelsComponent supplied by composition
 * picks the virtual source device and channels, and the item saves and restores the device id,
 * channel ids and configuration through MetadataContractContent. Once ready, it follows device
 * swaps by moving its subscriptions to the current device's gadget, and it folds every gadget
 * event into one ZForceGadgetStatusChanged event. Disposal disconnects the robot and removes those
 * subscriptions.
 */
namespace Aldatro.Workbench.RobotTools.Model.ProjectItems
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Media.Media3D;
    using Aldatro.Common;
    using Aldatro.Common.ZForce.Communication;
    using Aldatro.Domain.Robot.Model;
    using Aldatro.Workbench.Framework.Model;
    using Aldatro.Workbench.Framework.Model.Components;
    using Aldatro.Workbench.Framework.Model.GadgetModel;
    using Aldatro.Workbench.RobotTools.Model.RobotMeasurement;

    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class RobotMeasurementProjectItem
        : ProjectItemBase<IProjectItem, RobotMeasurementProjectItem.MetadataContractContent, RobotMeasurementProjectItem.UserStateContractContent>,
            IVirtualChannelsComponentProjectItem

    {
        public const string CurrentVersion = "1.0";
        public const string ProjectItemTypeId = "rts-robotmeasurement-item";
        private readonly RobotManager robotManager = new RobotManager();
        private readonly RobotMeasurementTest robotMeasurementTest = new RobotMeasurementTest();

        [Import] private VirtualChannelsComponent virtualChannelsComponent;
        /// <summary>
        /// Set by ConnectToRobot through the out argument of TryConnectRobot and cleared to null by
        /// DisconnectFromRobot.
        /// </summary>
        private IRobot robot;

        public VirtualChannelsComponent VirtualChannelsComponent { get { return this.virtualChannelsComponent; } }

        public bool IsChannelInCorrectMode { get; }

        #region Robot

        public event EventHandler RobotConnected;
        public event EventHandler RobotDisconnected;
        public event EventHandler<Vector3D> RobotPositionUpdated;

        public IRobot Robot
        {
            get { return this.robot; }
        }

        public RobotManager RobotManager
        {
            get { return this.robotManager; }
        }

        public RobotMeasurementTest RobotMeasurementTest
        {
            get { return robotMeasurementTest; }
        }

        /// <summary>
        /// Returns false without touching the current robot when one is already connected. On
        /// success RobotConnected is raised before position updates are hooked, so handlers of that
        /// event see Robot set but get positions only after this method returns.
        /// </summary>
        public bool ConnectToRobot(string port)
        {
            if (this.IsRobotConnected)
            {
                return false;
            }

            // The out argument writes straight into the robot field, so the field is overwritten
            // even when the call returns false.
            var success = this.robotManager.TryConnectRobot(out robot, port);
            if (success)
            {
                RaiseRobotConnected();
                this.robot.PositionUpdated += OnRobotPositionUpdated;
            }

            return success;
        }

        public void DisconnectFromRobot()
        {
            if (!this.IsRobotConnected)
            {
                return;
            }

            // Unhooking before Disconnect keeps late position updates from reaching listeners, and
            // clearing the field before raising RobotDisconnected lets handlers see
            // IsRobotConnected as false.
            this.robot.PositionUpdated -= OnRobotPositionUpdated;
            this.robot.Disconnect();

            this.robot = null;
            RaiseRobotDisconnected();
        }

        public bool IsRobotConnected
        {
            // Both checks matter: the field can hold a robot that has dropped its connection,
            // which counts as disconnected and lets ConnectToRobot make a new connection.
            get { return this.Robot != null && this.Robot.IsConnected; }
        }

        public bool IsDeviceConnected
        {
            get
            {
                // Only a selected virtual device that wraps a ZForceDigitizer counts as connected;
                // no device, or any other device type, gives false.
                var virtualDevice = this.virtualChannelsComponent.GetVirtualSourceDevice() as IVirtualZForceDevice;
                var zCoreDevice = virtualDevice?.GetZForceDevice() as ZForceDigitizer;

                return zCoreDevice != null;
            }
        }

        public async Task<bool> ReleaseRobotServoArm()
        {
            // Returns false without calling the robot when none is connected.
            if (!this.IsRobotConnected)
                return false;

            return await this.robot.ReleaseServoAsync();
        }

        /// <summary>
        /// Pushes the data types of the subscribed source channels to the digitizer, skipping
        /// channels without a DataType, then sets the data stream flag. It returns early, leaving
        /// the flag untouched, when there is no digitizer or no channel. Being async void, it gives
        /// control back to the caller at the first await, and the flag is set only after ApplyModes
        /// completes.
        /// </summary>
        public async void SetDeviceModeToChannelModeExclusive(bool enable = true)
        {
            var virtualDevice = this.virtualChannelsComponent.GetVirtualSourceDevice() as IVirtualZForceDevice;
            var digitizer = virtualDevice?.GetZForceDigitizer() as ZForceDigitizer;
            if (digitizer == null)
                return;

            // ToList makes the channel sequence be enumerated once for both the emptiness check
            // and the mode selection.
            var channels = this.virtualChannelsComponent.GetVirtualSourceChannels().ToList();
            if (!channels.Any())
                return;

            await digitizer.ApplyModes(channels.Where(channel => channel.DataType.HasValue).
                Select(channel => channel.DataType.Value));

            digitizer.IsDataStreamEnabled = enable;
        }

        public event EventHandler ZForceGadgetStatusChanged;

        #endregion

        #region Test configuration

        public event EventHandler TestConfigurationChanged;

        public RobotMeasurementConfiguration TestConfiguration
        {
            get { return this.RobotMeasurementTest.Configuration; }
            // Every assignment raises TestConfigurationChanged, including the one made when
            // restoring from project metadata.
            set
            {
                this.RobotMeasurementTest.Configuration = value;
                RaiseTestConfigurationChanged();
            }
        }

        #endregion

        #region Virtual source devices

        /// <summary>
        /// Selects the device first, then subscribes the single given channel.
        /// </summary>
        public void SetupVirtualSources(string virtualDeviceId, string virtualChannelId)
        {
            this.virtualChannelsComponent.SelectVirtualSourceDevice(virtualDeviceId);
            this.virtualChannelsComponent.SubscribeToVirtualChannel(virtualChannelId);
        }

        #endregion

        /// <summary>
        /// Captures what is persisted: the selected device id, the ids of the subscribed channels
        /// and the current test configuration.
        /// </summary>
        protected override MetadataContractContent GetTypedMetadataContractContent()
        {
            return new MetadataContractContent
            {
                VirtualDeviceId = this.VirtualChannelsComponent.VirtualSourceDeviceId,
                SubscribedVirtualChannels = this.VirtualChannelsComponent.SubscribedVirtualChannels
                    .Select(c => c.VirtualSourceChannelId),
                Configuration = TestConfiguration
            };
        }

        protected override void InitializeFromTypedContractContent(MetadataContractContent content)
        {
            base.InitializeFromTypedContractContent(content);
            this.VirtualChannelsComponent.SelectVirtualSourceDevice(content.VirtualDeviceId);

            // A null or empty channel list subscribes nothing.
            if (content.SubscribedVirtualChannels != null &&
                content.SubscribedVirtualChannels.Any())
            {
                foreach (var channelId in content.SubscribedVirtualChannels)
                {
                    this.VirtualChannelsComponent.SubscribeToVirtualChannel(channelId);
                }
            }

            // Assigned through the property, so TestConfigurationChanged fires; when OnReady runs,
            // it replaces a null configuration with a default.
            TestConfiguration = content.Configuration;
        }

        protected override void OnReady()
        {
            base.OnReady();
            
            // Subscribes to the gadget of the device selected at this point; the device Changing
            // and Changed handlers move these subscriptions when the selected device is swapped.
            this.SubscribeToZForceGadgetEvents();

            this.VirtualChannelsComponent.VirtualSourceDeviceChanging += this.OnVirtualSourceDeviceChanging;
            this.VirtualChannelsComponent.VirtualSourceDeviceChanged += this.OnVirtualSourceDeviceChanged;

            if (TestConfiguration == null)
            {
                SetDefaultConfiguration();
            }
        }

        protected override void DisposeManaged()
        {
            // Disconnecting first raises RobotDisconnected, if a robot was connected, before any
            // other teardown.
            this.DisconnectFromRobot();

            // Looks up the gadget of the device selected now, so it removes the handlers from that
            // gadget.
            this.UnsubscribeToZForceGadgetEvents();

            this.VirtualChannelsComponent.VirtualSourceDeviceChanging -= this.OnVirtualSourceDeviceChanging;
            this.VirtualChannelsComponent.VirtualSourceDeviceChanged -= this.OnVirtualSourceDeviceChanged;

            base.DisposeManaged();
        }

        private void OnRobotPositionUpdated(object sender, Vector3D e)
        {
            this.RobotPositionUpdated.Raise(this, e);
        }

        private void SubscribeToZForceGadgetEvents()
        {
            var virtualDevice = this.virtualChannelsComponent.GetVirtualSourceDevice() as IVirtualZForceDevice;
            var zForceGadget = virtualDevice?.Gadget as IVirtualZForceGadget;
            if (zForceGadget == null)
                return;

            zForceGadget.ZForceGadgetConnected += OnZForceGadgetConnected;
            zForceGadget.ZForceGadgetDisconnected += OnZForceGadgetDisconnected;
            zForceGadget.ZForceGadgetChanging += OnZForceGadgetChanging;
            zForceGadget.ZForceGadgetChanged += OnZForceGadgetChanged;
        }

        private void UnsubscribeToZForceGadgetEvents()
        {
            var virtualDevice = this.virtualChannelsComponent.GetVirtualSourceDevice() as IVirtualZForceDevice;
            var zForceGadget = virtualDevice?.Gadget as IVirtualZForceGadget;
            if (zForceGadget == null)
                return;

            zForceGadget.ZForceGadgetConnected -= OnZForceGadgetConnected;
            zForceGadget.ZForceGadgetDisconnected -= OnZForceGadgetDisconnected;
            zForceGadget.ZForceGadgetChanging -= OnZForceGadgetChanging;
            zForceGadget.ZForceGadgetChanged -= OnZForceGadgetChanged;
        }

        /// <summary>
        /// Unsubscribing here and resubscribing in the Changed handler keeps handlers attached only
        /// to the gadget of the current device.
        /// </summary>
        private void OnVirtualSourceDeviceChanging(object sender, EventArgs e)
        {
            UnsubscribeToZForceGadgetEvents();
        }

        private void OnVirtualSourceDeviceChanged(object sender, EventArgs e)
        {
            SubscribeToZForceGadgetEvents();
        }

        /// <summary>
        /// All four gadget events map to the same status event, so listeners must re-read device
        /// state such as IsDeviceConnected to learn what changed.
        /// </summary>
        private void OnZForceGadgetChanged(object sender, EventArgs e)
        {
            RaiseZForceGadgetStatusChanged();
        }

        private void OnZForceGadgetChanging(object sender, EventArgs e)
        {
            RaiseZForceGadgetStatusChanged();
        }

        private void OnZForceGadgetDisconnected(object sender, EventArgs e)
        {
            RaiseZForceGadgetStatusChanged();
        }

        private void OnZForceGadgetConnected(object sender, EventArgs e)
        {
            RaiseZForceGadgetStatusChanged();
        }

        private void RaiseZForceGadgetStatusChanged()
        {
            ZForceGadgetStatusChanged.Raise(this);
        }

        private void RaiseRobotConnected()
        {
            RobotConnected.Raise(this);
        }

        private void RaiseRobotDisconnected()
        {
            RobotDisconnected.Raise(this);
        }

        private void RaiseTestConfigurationChanged()
        {
            TestConfigurationChanged.Raise(this);
        }

        /// <summary>
        /// Written by GetTypedMetadataContractContent and read back by
        /// InitializeFromTypedContractContent.
        /// </summary>
        public class MetadataContractContent
        {
            public string VirtualDeviceId { get; set; }
            public IEnumerable<string> SubscribedVirtualChannels { get; set; }
            public RobotMeasurementConfiguration Configuration { get; set; }
        }

        /// <summary>
        /// Has no members, so the item keeps no per-user state.
        /// </summary>
        public class UserStateContractContent
        {
        }

        /// <summary>
        /// Exported as IProjectItemFactory; creates items under ProjectItemTypeId at
        /// CurrentVersion.
        /// </summary>
        [Export(typeof(IProjectItemFactory))]
        public class Factory : ProjectItemFactoryBase<RobotMeasurementProjectItem>
        {
            public Factory()
                : base(RobotMeasurementProjectItem.ProjectItemTypeId, RobotMeasurementProjectItem.CurrentVersion)
            {
            }
        }
    }
}
