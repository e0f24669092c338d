using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using Aldatro.Common.Model;
using Aldatro.Common.Model.Enums;
using Aldatro.Common.ZForce.Communication;
using Aldatro.DeviceInterface.Message;
using Aldatro.Workbench.Framework.Model;
using Aldatro.Workbench.Framework.Model.Components;
using Aldatro.Workbench.Framework.Model.GadgetModel;

namespace Aldatro.Workbench.Analyzer.Model.ProjectItems
{
    /// <summary>
    /// This project item is used for visualizing the device's tracking information as well as for visualizing the device's basic gesture data, if enabled.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class TrackingVisualizerProjectItem : ProjectItemBase<IProjectItem, TrackingVisualizerProjectItem.MetadataContractContent, TrackingVisualizerProjectItem.UserStateContractContent, object>, IRenamableModel, IVirtualSourcesProjectItem
    {
        /// <summary>
        /// Current project item version.
        /// </summary>
        public const string CurrentVersion = "1.0";
        /// <summary>
        /// Tracking visualizer project item type ID.
        /// </summary>
        public const string ProjectItemTypeId = "tracking-visualizer-item";

        /// <summary>
        /// A 1000 by 1000 area is used until the device reports a configured area or resolution, or
        /// saved metadata supplies one.
        /// </summary>
        private double activeAreaWidth = 1000;
        private double activeAreaHeight = 1000;
        private bool isVisualFeedbackSupported;
        private bool isVisualFeedbackEnabled;
        private bool isDeviceResolutionAvailable;
        /// <summary>
        /// Trailing and trail expiration are on by default, with an expiration time of 2000.
        /// </summary>
        private bool isTrailingEnabled = true;
        private bool isTrailingExpirationEnabled = true;
        private bool resizeActiveAreaWidthOnData = true;
        private bool resizeActiveAreaHeightOnData = true;
        private int trailingExpirationTime = 2000;
        private bool isTouchSizingEnabled;
        private ZForceLightingDevice lightingDevice;
        private LightingDeviceProfile lightingDeviceProfile;

        /// <summary>
        /// Event called when the ActiveAreaWidth property value has been changed.
        /// </summary>
        public event EventHandler ActiveAreaWidthChanged;
        /// <summary>
        /// Event called when the ActiveAreaHeight property value has been changed.
        /// </summary>
        public event EventHandler ActiveAreaHeightChanged;
        /// <summary>
        /// Event called when the IsDeviceResolutionAvailable-property value has been changed.
        /// </summary>
        public event EventHandler IsDeviceResolutionAvailableChanged;
        /// <summary>
        /// Event called when the TrailingExpirationTime property value has been changed.
        /// </summary>
        public event EventHandler TralingExpirationTimeChanged;
        /// <summary>
        /// Event called when the IsTrailingEnabled property value has been changed.
        /// </summary>
        public event EventHandler IsTrailingEnabledChanged;
        /// <summary>
        /// Event called when the IsTrailingExpirationEnabled property value has been changed.
        /// </summary>
        public event EventHandler IsTrailingExpirationEnabledChanged;
        /// <summary>
        /// Event called when the IsVisualFeedbackSupported property value has been changed.
        /// </summary>
        public event EventHandler IsVisualFeedbackSupportedChanged;
        /// <summary>
        /// Event called when the IsVisualFeedbackEnabled property value has been changed.
        /// </summary>
        public event EventHandler IsVisualFeedbackEnabledChanged;

        /// <summary>
        /// Event called when the IsTouchSizingEnabled property value has been changed.
        /// </summary>
        public event EventHandler IsTouchSizingEnabledChanged;

        [Import]
        private VirtualChannelsComponent virtualChannelsComponent;

        /// <summary>
        /// Gets the virtual channels component.
        /// </summary>
        /// <value>
        /// The virtual channels component.
        /// </value>
        public VirtualChannelsComponent VirtualChannelsComponent
        {
            get { return virtualChannelsComponent; }
        }

        /// <summary>
        /// Gets or sets the visualization surface width.
        /// </summary>
        public double ActiveAreaWidth
        {
            get { return activeAreaWidth; }
            set
            {
                SetPropertyBackingField(
                    ref activeAreaWidth,
                    value,
                    OnActiveAreaWidthChanged);
            }
        }

        /// <summary>
        /// Gets or sets the visualization surface height.
        /// </summary>
        public double ActiveAreaHeight
        {
            get { return activeAreaHeight; }
            set
            {
                SetPropertyBackingField(
                    ref activeAreaHeight,
                    value,
                    OnActiveAreaHeightChanged);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether device resolution information is available in the stream.
        /// The software connected to the ZForce device SDK uses this setting to set the correct resolution.
        /// If the resolution information is not available in the stream, the UI has to be configured manually to match the device resolution.
        /// </summary>
        public bool IsDeviceResolutionAvailable
        {
            get { return isDeviceResolutionAvailable; }
            set
            {
                SetPropertyBackingField(
                    ref isDeviceResolutionAvailable,
                    value,
                    OnIsDeviceResolutionAvailableChanged);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the active area width should be autoresized based on the range of X-data in the stream.
        /// </summary>
        public bool ResizeActiveAreaWidthOnData
        {
            get { return resizeActiveAreaWidthOnData; }
            set { SetPropertyBackingField(ref resizeActiveAreaWidthOnData, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the active area height should be autoresized based on the range of Y-data in the stream.
        /// </summary>
        public bool ResizeActiveAreaHeightOnData
        {
            get { return resizeActiveAreaHeightOnData; }
            set { SetPropertyBackingField(ref resizeActiveAreaHeightOnData, value); }
        }

        /// <summary>
        /// Gets or sets the trailing expiration time.
        /// </summary>
        /// <value>
        /// The trailing expiration time.
        /// </value>
        public int TrailingExpirationTime
        {
            get { return trailingExpirationTime; }
            set
            {
                SetPropertyBackingField(ref trailingExpirationTime, value, OnTrailingExpirationTimeChanged);
            }
        }

        /// <summary>
        /// Gets or sets a value specifying whether trailing of trackings should be enabled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if trailing of trackings should be enabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsTrailingEnabled
        {
            get { return isTrailingEnabled; }
            set { SetPropertyBackingField(ref isTrailingEnabled, value, OnIsTrailingEnabledChanged); }
        }

        /// <summary>
        /// Gets or sets a value specifying whether tail expiration of trailing should be enabled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if tail expiration of trailing should be enabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsTrailingExpirationEnabled
        {
            get { return isTrailingExpirationEnabled; }
            set { SetPropertyBackingField(ref isTrailingExpirationEnabled, value, OnIsTrailingExpirationEnabledChanged); }
        }

        /// <summary>
        /// Gets a value specifying if visual feedback is supported.
        /// </summary>
        public bool IsVisualFeedbackSupported
        {
            get { return isVisualFeedbackSupported; }
            set
            {
                SetPropertyBackingField(
                    ref isVisualFeedbackSupported,
                    value,
                    OnIsVisualFeedbackSupportedChanged);
                // Turning support off also turns the enabled flag off, so IsVisualFeedbackEnabled
                // never stays true without support. Turning support on does not enable it.
                if (!value)
                {
                    IsVisualFeedbackEnabled = false;
                }
            }
        }

        /// <summary>
        /// Gets a value specifying if visual feedback is enabled.
        /// </summary>
        public bool IsVisualFeedbackEnabled
        {
            get { return isVisualFeedbackEnabled; }
            set
            {
                SetPropertyBackingField(
                    ref isVisualFeedbackEnabled,
                    value,
                    OnIsVisualFeedbackEnabledChanged);
            }
        }

        /// <summary>
        /// Gets or sets a value specifying whether sizing of touch points should be enabled.
        /// </summary>
        public bool IsTouchSizingEnabled
        {
            get { return isTouchSizingEnabled; }
            set { SetPropertyBackingField(ref isTouchSizingEnabled, value, OnIsTouchSizingEnabledChanged); }
        }

        /// <summary>
        /// Gets value indicating whether the device is in the correct mode or not.
        /// </summary>
        public bool IsChannelInCorrectMode
        {
            get
            {
                var channels = VirtualChannelsComponent.GetVirtualSourceChannels();
                // Recorded channels count as correct whatever their IsActive state. A null entry
                // makes the result false. An empty channel list gives true.
                return channels.All(c => c is IRecordedVirtualChannel || (c != null && c.IsActive));
            }
        }

        /// <summary>
        /// Gets or sets the virtual source tracking channel id.
        /// </summary>
        public string VirtualSourceTrackingChannelId { get; set; }
        /// <summary>
        /// Gets or sets the virtual source gesture channel id.
        /// </summary>
        public string VirtualSourceGestureChannelId { get; set; }

        /// <summary>
        /// Gets the device physical width.
        /// </summary>
        public int? DevicePhysicalWidth { get; private set; }
        /// <summary>
        /// Gets the device physical height.
        /// </summary>
        public int? DevicePhysicalHeight { get; private set; }

        /// <summary>
        /// Gets the lighting device profile.
        /// </summary>
        public LightingDeviceProfile LightingDeviceProfile
        {
            get { return lightingDeviceProfile; }
        }

        /// <summary>
        /// Sets the static name of the project item, which is not editable by the user.
        /// </summary>
        /// <param name="name"></param>
        public void SetName(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Applies the virtual gadget and channel id.
        /// </summary>
        /// <param name="virtualDeviceId">The virtual device identifier.</param>
        /// <param name="virtualChannelId">The virtual channel identifier.</param>
        public void SetupVirtualSources(string virtualDeviceId, string virtualChannelId)
        {
            // The device is selected before subscribing, so the channel id is applied after the
            // device selection.
            VirtualChannelsComponent.SelectVirtualSourceDevice(virtualDeviceId);
            VirtualChannelsComponent.SubscribeToVirtualChannel(virtualChannelId);
        }

        /// <summary>
        /// Updates the various properties of the project item.
        /// </summary>
        public void UpdateProperties()
        {
            // GetDeviceInformationAsync and GetActiveArea are async void. This method returns
            // before their results arrive, and their exceptions are caught inside them.
            // CheckForLightingDevice finishes before return.
            GetDeviceInformationAsync();
            GetActiveArea();
            CheckForLightingDevice();
        }

        /// <summary>
        /// Sets the device mode according to the data types of the subscribed channels and enables the data stream.
        /// </summary>
        public async Task SetDeviceModeToChannelModeExclusiveAsync()
        {
            // Returns without touching the device when the source is not a ZForce digitizer or no
            // channels are subscribed. In those cases the data stream is not enabled either.
            var virtualDevice = virtualChannelsComponent.GetVirtualSourceDevice() as IVirtualZForceDevice;
            var digitizer = virtualDevice?.GetZForceDigitizer() as ZForceDigitizer;
            if (digitizer == null)
                return;

            var channels = virtualChannelsComponent.GetVirtualSourceChannels().ToList();
            if (!channels.Any())
                return;

            // Gesture plus tracking applies the combined setup. Tracking alone selects Detection,
            // and gesture alone selects Gesture. With neither, the mode is left as it was, but the
            // stream is still enabled.
            if (channels.Any(c => c.DataType == ChannelDataType.Gesture) &&
                channels.Any(c => c.DataType == ChannelDataType.Tracking))
            {
                await digitizer.ApplyDetectionAndGesture();
            }
            else if (channels.Any(c => c.DataType == ChannelDataType.Tracking))
            {
                digitizer.Mode = DigitizerMode.Detection;
            }
            else if (channels.Any(c => c.DataType == ChannelDataType.Gesture))
            {
                digitizer.Mode = DigitizerMode.Gesture;
            }
            digitizer.IsDataStreamEnabled = true;
        }

        protected override void OnReady()
        {
            base.OnReady();
            // Gadget events are wired for the device selected at ready time. The device-change
            // handlers below rewire them when the source device changes.
            SubscribeToZForceGadgetEvents();
            virtualChannelsComponent.VirtualSourceDeviceChanging += OnVirtualSourceDeviceChanging;
            virtualChannelsComponent.VirtualSourceDeviceChanged += OnVirtualSourceDeviceChanged;
        }

        protected override void DisposeManaged()
        {
            // Unsubscribes from the gadget of the currently selected device, which is the one
            // subscribed last through OnReady or OnVirtualSourceDeviceChanged.
            UnsubscribeToZForceGadgetEvents();
            virtualChannelsComponent.VirtualSourceDeviceChanging -= OnVirtualSourceDeviceChanging;
            virtualChannelsComponent.VirtualSourceDeviceChanged -= OnVirtualSourceDeviceChanged;
            base.DisposeManaged();
        }

        /// <summary>
        /// Metadata content contract.
        /// </summary>
        public class MetadataContractContent
        {
            /// <summary>
            /// Gets or sets the virtual device id.
            /// </summary>
            public string VirtualDeviceId { get; set; }
            /// <summary>
            /// Gets or sets the virtual tracking channel id.
            /// </summary>
            public string VirtualTrackingChannelId { get; set; }
            /// <summary>
            /// Gets or sets the virtual gesture channel id.
            /// </summary>
            public string VirtualGestureChannelId { get; set; }

            /// <summary>
            /// Gets or sets the device active area width.
            /// </summary>
            public double? ActiveAreaWidth { get; set; }
            /// <summary>
            /// Gets or sets the device active area height.
            /// </summary>
            public double? ActiveAreaHeight { get; set; }
            /// <summary>
            /// Gets or sets a value specifying whether device reports resolution information in the data stream
            /// </summary>
            public bool? IsDeviceResolutionAvailable { get; set; }
        }

        /// <summary>
        /// User state content contract.
        /// </summary>
        public class UserStateContractContent
        {
            /// <summary>
            /// Gets or sets a value indicating whether sizing of touch points is enabled.
            /// </summary>
            public bool? IsTouchSizingEnabled { get; set; }
            /// <summary>
            /// Gets or sets a value specifying whether trailing of trackings is enabled or not.
            /// </summary>
            public bool? IsTrailingEnabled { get; set; }
            /// <summary>
            /// Gets or sets a value specifying whether tail expiration of tracking trails is enabled or not.
            /// </summary>
            public bool? IsTrailingExpirationEnabled { get; set; }
            /// <summary>
            /// Gets or sets the trailing expiration time.
            /// </summary>
            public int? TrailingExpirationTime { get; set; }
            /// <summary>
            /// Gets or sets a value indicating whether the active area width should be resized on data.
            /// </summary>
            public bool? ResizeActiveAreaWidthOnData { get; set; }
            /// <summary>
            /// Gets or sets a value indicating whether the active area height should be resized on data.
            /// </summary>
            public bool? ResizeActiveAreaHeightOnData { get; set; }

            /// <summary>
            /// Gets or sets the device physical width.
            /// </summary>
            public int? DevicePhysicalWidth { get; set; }
            /// <summary>
            /// Gets or sets the device physical height.
            /// </summary>
            public int? DevicePhysicalHeight { get; set; }
        }

        /// <summary>
        /// Project item factory for tracking visualizer items.
        /// </summary>
        [Export(typeof(IAnalyzerProjectItemFactory))]
        [Export(typeof(IProjectItemFactory))]
        public class Factory : ProjectItemFactoryBase<TrackingVisualizerProjectItem>, IAnalyzerProjectItemFactory
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="Factory"/> class.
            /// </summary>
            public Factory()
                :
                base(TrackingVisualizerProjectItem.ProjectItemTypeId, TrackingVisualizerProjectItem.CurrentVersion)
            {
            }

            /// <summary>
            /// Gets a list of device types for which this project node is valid.
            /// </summary>
            public IEnumerable<DeviceType> ValidForDevices
            {
                get
                {
                    return new List<DeviceType>
                           {
                               DeviceType.Zforce,
                               DeviceType.ZforceTc,
                               DeviceType.ZforceAir
                           };
                }
            }

            /// <summary>
            /// Gets a list of channel data types for which this project node will be displayed.
            /// </summary>
            /// <value>
            /// The channel data types for which this project node will be displayed.
            /// </value>
            public IEnumerable<ChannelDataType> ValidForChannels
            {
                get
                {
                    return new List<ChannelDataType>
                           {
                               ChannelDataType.Tracking
                           };
                }
            }
        }

        #region Gadget states

        /// <summary>
        /// Does nothing when the source device has no ZForce gadget.
        /// </summary>
        private void SubscribeToZForceGadgetEvents()
        {
            var vd = virtualChannelsComponent.GetVirtualSourceDevice() as IVirtualZForceDevice;
            var gadget = vd?.Gadget as IVirtualZForceGadget;
            if (gadget == null)
                return;
            gadget.ZForceGadgetConnected += OnZForceGadgetConnected;
            gadget.ZForceGadgetDisconnected += OnZForceGadgetDisconnected;
            gadget.ZForceGadgetChanging += OnZForceGadgetChanging;
            gadget.ZForceGadgetChanged += OnZForceGadgetChanged;
        }

        private void UnsubscribeToZForceGadgetEvents()
        {
            var vd = virtualChannelsComponent.GetVirtualSourceDevice() as IVirtualZForceDevice;
            var gadget = vd?.Gadget as IVirtualZForceGadget;
            if (gadget == null)
                return;
            gadget.ZForceGadgetConnected -= OnZForceGadgetConnected;
            gadget.ZForceGadgetDisconnected -= OnZForceGadgetDisconnected;
            gadget.ZForceGadgetChanging -= OnZForceGadgetChanging;
            gadget.ZForceGadgetChanged -= OnZForceGadgetChanged;
        }
        
        private async void GetDeviceInformationAsync()
        {
            // Cleared first, so a failed or rejected query leaves the dimensions null rather than
            // stale.
            DevicePhysicalWidth = null;
            DevicePhysicalHeight = null;
            var vd = virtualChannelsComponent.GetVirtualSourceDevice() as IVirtualZForceDevice;
            var digitizer = vd?.GetZForceDigitizer() as ZForceDigitizer;
            if (digitizer == null)
                return;
            DeviceInformationData devInfoResponse = null;
            try
            {
                // Exceptions are only written to the console. A null response is handled by the
                // check below.
                devInfoResponse = await digitizer.GetDeviceInformationAsyncSafe();
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception in TrackingVisualizerProjectItem.GetDeviceInformationAsync: " + e);
            }
            // Zero or negative dimensions count as unavailable, so stored values are always
            // positive.
            if (devInfoResponse?.DeviceInformation != null && 
                devInfoResponse.DeviceInformation.PhysicalWidth > 0 &&
                devInfoResponse.DeviceInformation.PhysicalHeight > 0)
            {
                DevicePhysicalWidth = devInfoResponse.DeviceInformation?.PhysicalWidth;
                DevicePhysicalHeight = devInfoResponse.DeviceInformation?.PhysicalHeight;
            }
        }

        /// <summary>
        /// Any lighting device on the gadget marks visual feedback as supported. With several, the
        /// last one found wins. Finding none leaves IsVisualFeedbackSupported unchanged. Device and
        /// gadget change handlers reset it to false beforehand.
        /// </summary>
        private void CheckForLightingDevice()
        {
            var vd = virtualChannelsComponent.GetVirtualSourceDevice() as IVirtualZForceDevice;
            var gadget = vd?.Gadget as IVirtualZForceGadget;
            if (gadget == null)
                return;
            foreach (var device in gadget.Devices)
            {
                var zForceDevice = (device as IVirtualZForceDevice)?.GetZForceDevice();
                if (zForceDevice is ZForceLightingDevice)
                {
                    IsVisualFeedbackSupported = true;
                    lightingDevice = zForceDevice as ZForceLightingDevice;
                    // The rim profile is chosen when any device on the gadget is ZforceTc;
                    // otherwise the switch profile is used.
                    if (gadget.Devices.Any(d => d.Type == DeviceType.ZforceTc))
                    {
                        lightingDeviceProfile = new RimLightingDeviceProfile(lightingDevice);
                    }
                    else
                    {
                        lightingDeviceProfile = new SwitchLightingDeviceProfile(lightingDevice);
                    }
                }
            }
        }

        /// <summary>
        /// Runs while the old device is still selected, so UnsubscribeToZForceGadgetEvents finds
        /// the old gadget and detaches from it.
        /// </summary>
        private void OnVirtualSourceDeviceChanging(object sender, EventArgs args)
        {
            IsVisualFeedbackSupported = false;
            lightingDevice = null;
            UnsubscribeToZForceGadgetEvents();
        }

        private void OnVirtualSourceDeviceChanged(object sender, EventArgs args)
        {
            // Subscribes to the new gadget before refreshing, so connect and change events from it
            // are not missed afterwards.
            SubscribeToZForceGadgetEvents();
            UpdateProperties();
        }

        private void OnZForceGadgetConnected(object sender, EventArgs args)
        {
            UpdateProperties();
        }

        private void OnZForceGadgetDisconnected(object sender, EventArgs args)
        {
            // Visual feedback stays off until the next UpdateProperties finds a lighting device
            // again.
            IsVisualFeedbackSupported = false;
            lightingDevice = null;
        }

        private void OnZForceGadgetChanging(object sender, EventArgs args)
        {
            IsVisualFeedbackSupported = false;
            lightingDevice = null;
        }

        private void OnZForceGadgetChanged(object sender, EventArgs args)
        {
            UpdateProperties();
        }

        /// <summary>
        /// Prefers the sub-touch active area from the device configuration and falls back to the
        /// device resolution. If neither is available, the current sizes and
        /// IsDeviceResolutionAvailable are left unchanged. Any exception sets
        /// IsDeviceResolutionAvailable to false.
        /// </summary>
        private async void GetActiveArea()
        {
            try
            {
                var conf = await GetDeviceConfiguration();
                var subTouchActiveArea = conf?.SubTouchActiveArea;
                // Size is the span between the bounds, truncated to an integer. For example,
                // LowBoundX 100 and HighBoundX 1100 give a width of 1000.
                if (subTouchActiveArea != null &&
                    subTouchActiveArea.HighBoundX != null &&
                    subTouchActiveArea.HighBoundY != null &&
                    subTouchActiveArea.LowBoundY != null &&
                    subTouchActiveArea.LowBoundX != null)
                {
                    // Convert from Max x from device band to the size of the output sub touch area.
                    ActiveAreaWidth = (int)(subTouchActiveArea.HighBoundX - subTouchActiveArea.LowBoundX);
                    // The height uses the Y bounds the same way. Both sizes are set before
                    // IsDeviceResolutionAvailable, so handlers of that event already see them.
                    ActiveAreaHeight = (int)(subTouchActiveArea.HighBoundY - subTouchActiveArea.LowBoundY);
                    IsDeviceResolutionAvailable = true;
                }
                else
                {
                    var resolution = await GetDeviceResolution();
                    if (resolution != null &&
                        resolution.Y != null &&
                        resolution.X != null)
                    {
                        // Resolution X and Y are truncated to whole numbers before being stored.
                        ActiveAreaWidth = (int)resolution.X;
                        ActiveAreaHeight = (int)resolution.Y;
                        IsDeviceResolutionAvailable = true;
                    }
                }

            }
            catch (Exception e)
            {
                Console.WriteLine("Exception in TrackingVisualizerProjectItem.GetActiveArea: " + e);
                IsDeviceResolutionAvailable = false;
            }
        }

        private async Task<ResolutionData> GetDeviceResolution()
        {
            // Returns null when the source device is not a ZForce digitizer. GetActiveArea treats
            // null as no resolution.
            var digitizer = (virtualChannelsComponent.GetVirtualSourceDevice() as IVirtualZForceDevice)?.GetZForceDevice() as ZForceDigitizer;
            if (digitizer == null)
                return null;
            return await digitizer.GetDeviceResolutionAsyncSafe();
        }

        private async Task<DeviceConfigurationData> GetDeviceConfiguration()
        {
            // Returns null when the source device is not a ZForce digitizer, which makes
            // GetActiveArea fall back to the resolution.
            var digitizer = (virtualChannelsComponent.GetVirtualSourceDevice() as IVirtualZForceDevice)?.GetZForceDevice() as ZForceDigitizer;
            if (digitizer == null)
                return null;
            return await digitizer.GetDeviceConfigurationAsyncSafe();
        }


        #endregion Gadget states

        #region Change notifications

        private void OnActiveAreaWidthChanged()
        {
            RaiseActiveAreaWidthChanged();
        }

        private void OnActiveAreaHeightChanged()
        {
            RaiseActiveAreaHeightChanged();
        }

        private void OnIsDeviceResolutionAvailableChanged()
        {
            RaiseIsDeviceResolutionAvailableChanged();
        }

        private void OnTrailingExpirationTimeChanged()
        {
            // A time of 0 turns trailing off through the property, which raises
            // IsTrailingEnabledChanged. A positive time turns it back on by writing the field, so
            // no IsTrailingEnabledChanged event is raised in that case.
            if (TrailingExpirationTime == 0 && isTrailingEnabled)
            {
                IsTrailingEnabled = false;
            }
            if (TrailingExpirationTime > 0 && !isTrailingEnabled)
            {
                isTrailingEnabled = true;
            }
            RaiseTrailingExpirationTimeChanged();
        }

        private void OnIsTrailingEnabledChanged()
        {
            RaiseIsTrailingEnabledChanged();
        }

        private void OnIsTrailingExpirationEnabledChanged()
        {
            // Trailing follows the expiration flag. The field is written directly, so no
            // IsTrailingEnabledChanged event is raised.
            isTrailingEnabled = isTrailingExpirationEnabled;
            RaiseIsTrailingExpirationEnabledChanged();
        }

        private void OnIsVisualFeedbackSupportedChanged()
        {
            RaiseIsVisualFeedbackSupportedChanged();
        }

        private void OnIsVisualFeedbackEnabledChanged()
        {
            RaiseIsVisualFeedbackEnabledChanged();
        }

        private void OnIsTouchSizingEnabledChanged()
        {
            RaiseIsTouchSizingEnabledChanged();
        }

        private void RaiseIsTouchSizingEnabledChanged()
        {
            IsTouchSizingEnabledChanged.Raise(this);
        }
        
        private void RaiseActiveAreaWidthChanged()
        {
            ActiveAreaWidthChanged.Raise(this);
        }

        private void RaiseActiveAreaHeightChanged()
        {
            ActiveAreaHeightChanged.Raise(this);
        }

        private void RaiseIsDeviceResolutionAvailableChanged()
        {
            IsDeviceResolutionAvailableChanged.Raise(this);
        }

        private void RaiseTrailingExpirationTimeChanged()
        {
            TralingExpirationTimeChanged.Raise(this);
        }

        private void RaiseIsTrailingEnabledChanged()
        {
            IsTrailingEnabledChanged.Raise(this);
        }

        private void RaiseIsTrailingExpirationEnabledChanged()
        {
            IsTrailingExpirationEnabledChanged.Raise(this);
        }

        private void RaiseIsVisualFeedbackSupportedChanged()
        {
            IsVisualFeedbackSupportedChanged.Raise(this);
        }

        private void RaiseIsVisualFeedbackEnabledChanged()
        {
            IsVisualFeedbackEnabledChanged.Raise(this);
        }

        #endregion Change notifications

        protected override MetadataContractContent GetTypedMetadataContractContent()
        {
            // Area and resolution availability are saved as metadata. Physical size and trailing
            // settings go to user state.
            return new MetadataContractContent
                   {
                       VirtualDeviceId = VirtualChannelsComponent.VirtualSourceDeviceId,
                       VirtualTrackingChannelId = VirtualSourceTrackingChannelId,
                       VirtualGestureChannelId = VirtualSourceGestureChannelId,
                       ActiveAreaWidth = ActiveAreaWidth,
                       ActiveAreaHeight = ActiveAreaHeight,
                       IsDeviceResolutionAvailable = IsDeviceResolutionAvailable
                   };
        }

        protected override void InitializeFromTypedContractContent(MetadataContractContent content)
        {
            base.InitializeFromTypedContractContent(content);
            VirtualChannelsComponent.SelectVirtualSourceDevice(content.VirtualDeviceId);
            // Subscribes to both the tracking and the gesture channel after the device is
            // selected.
            VirtualChannelsComponent.SubscribeToVirtualChannel(content.VirtualTrackingChannelId);
            VirtualChannelsComponent.SubscribeToVirtualChannel(content.VirtualGestureChannelId);
            VirtualSourceTrackingChannelId = content.VirtualTrackingChannelId;
            VirtualSourceGestureChannelId = content.VirtualGestureChannelId;
            // Null fields keep the current values, so the 1000 default survives when no area was
            // saved.
            if (content.ActiveAreaWidth != null)
                ActiveAreaWidth = content.ActiveAreaWidth.Value;
            if (content.ActiveAreaHeight != null)
                ActiveAreaHeight = content.ActiveAreaHeight.Value;
            if (content.IsDeviceResolutionAvailable != null)
                IsDeviceResolutionAvailable = content.IsDeviceResolutionAvailable.Value;
        }

        protected override UserStateContractContent GetTypedUserStateContractContent()
        {
            return new UserStateContractContent
                   {
                       IsTouchSizingEnabled = IsTouchSizingEnabled,
                       IsTrailingEnabled = IsTrailingEnabled,
                       IsTrailingExpirationEnabled = IsTrailingExpirationEnabled,
                       TrailingExpirationTime = TrailingExpirationTime,
                       ResizeActiveAreaWidthOnData = ResizeActiveAreaWidthOnData,
                       ResizeActiveAreaHeightOnData = ResizeActiveAreaHeightOnData,
                       DevicePhysicalWidth = DevicePhysicalWidth,
                       DevicePhysicalHeight = DevicePhysicalHeight
                   };
        }

        /// <summary>
        /// Order matters. IsTrailingExpirationEnabled overwrites the trailing field when it
        /// changes, and TrailingExpirationTime can then turn trailing off or on again. The final
        /// IsTrailingEnabled therefore depends on all three, not only its own saved value.
        /// </summary>
        protected override void InitializeFromTypedUserStateContractContent(UserStateContractContent contract)
        {
            base.InitializeFromTypedUserStateContractContent(contract);
            if (contract.IsTouchSizingEnabled != null)
                IsTouchSizingEnabled = contract.IsTouchSizingEnabled.Value;
            if (contract.IsTrailingEnabled != null)
                IsTrailingEnabled = contract.IsTrailingEnabled.Value;
            if (contract.IsTrailingExpirationEnabled != null)
                IsTrailingExpirationEnabled = contract.IsTrailingExpirationEnabled.Value;
            if (contract.TrailingExpirationTime != null)
                TrailingExpirationTime = contract.TrailingExpirationTime.Value;
            if (contract.ResizeActiveAreaWidthOnData != null)
                ResizeActiveAreaWidthOnData = contract.ResizeActiveAreaWidthOnData.Value;
            if (contract.ResizeActiveAreaHeightOnData != null)
                ResizeActiveAreaHeightOnData = contract.ResizeActiveAreaHeightOnData.Value;
            // Restored sizes last only until GetDeviceInformationAsync runs. It resets them to
            // null and keeps only positive values reported by the device.
            if (contract.DevicePhysicalWidth != null)
                DevicePhysicalWidth = contract.DevicePhysicalWidth.Value;
            if (contract.DevicePhysicalHeight != null)
                DevicePhysicalHeight = contract.DevicePhysicalHeight.Value;
        }

        private DigitizerMode ChannelDataTypeToMode(ChannelDataType channelDataType)
        {
            // Maps a channel data type to a digitizer mode. Both tracking types map to Detection,
            // and raw touch data maps to None. Any other type throws ArgumentOutOfRangeException.
            switch (channelDataType)
            {
                case ChannelDataType.GestureData:
                    return DigitizerMode.Gesture;

                case ChannelDataType.RawTouchData:
                    return DigitizerMode.None;

                case ChannelDataType.TrackingData:
                    return DigitizerMode.Detection;

                case ChannelDataType.SecondaryTrackingData:
                    return DigitizerMode.Detection;

                default:
                    throw new ArgumentOutOfRangeException("channelDataType", channelDataType, null);
            }
        }

    }
}
