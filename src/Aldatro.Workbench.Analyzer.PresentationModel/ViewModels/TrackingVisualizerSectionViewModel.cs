/*
 * Turns channel data into canvas markers and, when visual feedback is on, into LED updates on the
 * model's lighting profile. OnData receives touches and gestures through the callbacks set in
 * SubscribeToChannels. It maps each one into view pixels using the scaling and offsets from
 * UpdateScalingAndOffset, which fit the model's active area inside the view. It then raises
 * NewData with the batch. Touches also update the LED touch state that a long-running task diffs
 * every 60 ms and sends to the device, with both sides locking CurrentTouchState. Model and
 * document events are hooked in OnSubscribeToModel, while channel callbacks are attached once view
 * services exist and are torn down and rebuilt when the source channel or device changes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Aldatro.Common.Model;
using Aldatro.Common.Model.Channels;
using Aldatro.Common.PresentationModel;
using Aldatro.Workbench.Analyzer.Model;
using Aldatro.Workbench.Analyzer.Model.ProjectItems;
using Aldatro.Workbench.Framework.Model.Components;
using Aldatro.Workbench.Framework.Model.GadgetModel;
using Aldatro.Workbench.Framework.PresentationModel.ViewModels;
using Aldatro.DeviceInterface.Api.Payloads;

namespace Aldatro.Workbench.Analyzer.PresentationModel.ViewModels
{
    /// <summary>
    /// MEF export with NonShared creation, so each import gets its own instance.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class TrackingVisualizerSectionViewModel : AnalyzerSectionViewModelBase<TrackingVisualizerProjectItem>
    {
        private bool isDataLive;
        private bool recordedChannnelVisualizer;
        /// <summary>
        /// UpdateScalingAndOffset clears this collection and UpdateDeviceBoundsViewModel adds one
        /// entry inside the same UI-thread action, so after a rescale it holds one rectangle.
        /// </summary>
        private readonly ObservableCollection<DeviceBoundsViewModel> deviceBoundsViewModels = new ObservableCollection<DeviceBoundsViewModel>();
        private ChannelDataFormatDescriptor dataFormatDescriptor;
        private bool visualFeedbackEnabled;
        /// <summary>
        /// viewWidth and viewHeight are the on-screen size; virtualWidth and virtualHeight are the
        /// active area in data coordinates. Scaling converts data units to view units, and the
        /// offsets centre the scaled area.
        /// </summary>
        private double viewWidth;
        private double viewHeight;
        private double virtualWidth;
        private double virtualHeight;
        private double scaling;
        private double offsetX;
        private double offsetY;
        /// <summary>
        /// stopWatch and lastLightingUpdate throttle SendLightingDelta; both are reset each time
        /// feedback is enabled.
        /// </summary>
        private Stopwatch stopWatch;
        private Task sendLightingUpdateTask;
        /// <summary>
        /// Loop flag polled by SendLightingDelta; clearing it ends the loop after its current pass.
        /// </summary>
        private bool sendLightingRunning;
        private long lastLightingUpdate;

        /// <summary>
        /// Palette indexed by touch or gesture id, wrapped by its 11 entries in OnData, so id 13
        /// gets Blue (13 - 11 = 2).
        /// </summary>
        public readonly Color[] Colors =
        {
            System.Windows.Media.Colors.Red,
            System.Windows.Media.Colors.Green,
            System.Windows.Media.Colors.Blue,
            System.Windows.Media.Colors.Chocolate,
            System.Windows.Media.Colors.Orange,
            System.Windows.Media.Colors.Purple,
            System.Windows.Media.Colors.Teal,
            System.Windows.Media.Colors.Olive,
            System.Windows.Media.Colors.DarkSalmon,
            System.Windows.Media.Colors.DarkRed,
            System.Windows.Media.Colors.Navy
        };

        public TrackingVisualizerSectionViewModel() : base(null, null, "Tracking")
        {
        }

        /// <summary>
        /// Each of the four size setters passes UpdateScalingAndOffset to SetPropertyBackingField,
        /// so a new view or virtual size recomputes the fit.
        /// </summary>
        public double ViewWidth
        {
            get { return viewWidth; }
            set { SetPropertyBackingField(ref viewWidth, value, UpdateScalingAndOffset); }
        }

        public double ViewHeight
        {
            get { return viewHeight; }
            set { SetPropertyBackingField(ref viewHeight, value, UpdateScalingAndOffset); }
        }

        public double VirtualWidth
        {
            get { return virtualWidth; }
            set { SetPropertyBackingField(ref virtualWidth, value, UpdateScalingAndOffset); }
        }

        public double VirtualHeight
        {
            get { return virtualHeight; }
            set { SetPropertyBackingField(ref virtualHeight, value, UpdateScalingAndOffset); }
        }

        /// <summary>
        /// These read-through properties have no change notification of their own;
        /// NotifyAllPropertiesChanged in OnSubscribeToModel refreshes bindings to them.
        /// </summary>
        public bool IsTrailingEnabled
        {
            get { return Model.IsTrailingEnabled; }
        }

        public int TrailingExpirationTime
        {
            get { return Model.TrailingExpirationTime; }
        }

        /// <summary>
        /// Raised from OnData with the markers built from one data object, and only when there is
        /// at least one.
        /// </summary>
        public event EventHandler<NewDataEventArgs> NewData;

        public IEnumerable<DeviceBoundsViewModel> DeviceBoundsViewModels
        {
            get { return deviceBoundsViewModels; }
        }

        public ChannelDataFormatDescriptor DataFormatDescriptor
        {
            get { return dataFormatDescriptor; }
            private set { SetPropertyBackingField(ref dataFormatDescriptor, value); }
        }

        public bool RecordedChannelVisualizer
        {
            get { return recordedChannnelVisualizer; }
            private set { SetPropertyBackingField(ref recordedChannnelVisualizer, value); }
        }

        public bool IsDataLive
        {
            get { return isDataLive; }
            private set { SetPropertyBackingField(ref isDataLive, value); }
        }

        public bool IsChannelInCorrectMode
        {
            get { return Model.IsChannelInCorrectMode; }
        }

        /// <summary>
        /// Seeds the virtual size from the model's active area. The setters call
        /// UpdateScalingAndOffset, which returns at once until the view size is non-zero.
        /// </summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();
            VirtualWidth = Model.ActiveAreaWidth;
            VirtualHeight = Model.ActiveAreaHeight;
        }

        /// <summary>
        /// The flag is cleared and the lighting task awaited before teardown, so the loop is no
        /// longer reading LightingDeviceProfile while channel callbacks are removed; a null task is
        /// skipped.
        /// </summary>
        protected override void DisposeManaged()
        {
            sendLightingRunning = false;
            sendLightingUpdateTask?.Wait();
            TeardownVisualization();
            base.DisposeManaged();
        }

        /// <summary>
        /// The feedback-changed event only fires on later changes, so an already enabled state
        /// starts the lighting loop here. The sendLightingRunning check keeps a resubscribe from
        /// starting a second loop.
        /// </summary>
        protected override void OnSubscribeToModel()
        {
            base.OnSubscribeToModel();
            visualFeedbackEnabled = Model.IsVisualFeedbackEnabled;
            if (visualFeedbackEnabled && !sendLightingRunning)
                OnIsFeedbackEnabledChanged(this, EventArgs.Empty);
            Model.ActiveAreaWidthChanged += OnActiveAreaWidthChanged;
            Model.ActiveAreaHeightChanged += OnActiveAreaHeightChanged;
            Model.IsVisualFeedbackEnabledChanged += OnIsFeedbackEnabledChanged;
            Model.VirtualChannelsComponent.IsVirtualSourceChannelActiveChanged += OnVirtualSourceChannelIsActiveChanged;
            Model.VirtualChannelsComponent.VirtualSourceDeviceChanging += OnVirtualSourceDeviceChanging;
            Model.VirtualChannelsComponent.VirtualSourceDeviceChanged += OnVirtualSourceDeviceChanged;
            Model.VirtualChannelsComponent.VirtualSourceChannelChanging += OnVirtualSourceChannelChanging;
            Model.VirtualChannelsComponent.VirtualSourceChannelChanged += OnVirtualSourceChannelChanged;
            DocumentViewModel.Activated += OnDocumentActivatedChanged;
            NotifyAllPropertiesChanged();
        }

        /// <summary>
        /// Detaches the same handlers that OnSubscribeToModel attaches, before the base
        /// unsubscribes.
        /// </summary>
        protected override void OnUnsubscribeFromModel()
        {
            Model.ActiveAreaWidthChanged -= OnActiveAreaWidthChanged;
            Model.ActiveAreaHeightChanged -= OnActiveAreaHeightChanged;
            Model.IsVisualFeedbackEnabledChanged -= OnIsFeedbackEnabledChanged;
            Model.VirtualChannelsComponent.IsVirtualSourceChannelActiveChanged -= OnVirtualSourceChannelIsActiveChanged;
            Model.VirtualChannelsComponent.VirtualSourceDeviceChanging -= OnVirtualSourceDeviceChanging;
            Model.VirtualChannelsComponent.VirtualSourceDeviceChanged -= OnVirtualSourceDeviceChanged;
            Model.VirtualChannelsComponent.VirtualSourceChannelChanging -= OnVirtualSourceChannelChanging;
            Model.VirtualChannelsComponent.VirtualSourceChannelChanged -= OnVirtualSourceChannelChanged;
            DocumentViewModel.Activated -= OnDocumentActivatedChanged;
            base.OnUnsubscribeFromModel();
        }

        /// <summary>
        /// Channel data callback. One data object can be both tracking and gesture data; markers
        /// from both branches go into one list and one NewData event.
        /// </summary>
        private void OnData(IChannelData data)
        {
            var trackingData = data as ITrackingData;
            var gestureData = data as IGestureData;
            var list = new List<CanvasItemViewModel>();

            if (trackingData != null)
            {
                foreach (var touch in trackingData.Touches)
                {
                    var color = System.Windows.Media.Colors.Teal;
                    var id = touch.Id;
                    // Wraps the id into the palette range, the same as id modulo Colors.Length for
                    // non-negative ids.
                    while (id >= Colors.Length)
                    {
                        id -= Colors.Length;
                    }

                    color = Colors[id];

                    // When resizing on data is enabled, the model's area grows to the largest
                    // coordinate seen; this code only ever enlarges it.
                    if (Model.ResizeActiveAreaWidthOnData)
                    {
                        if (touch.Location.X > Model.ActiveAreaWidth)
                            Model.ActiveAreaWidth = touch.Location.X;
                    }

                    if (Model.ResizeActiveAreaHeightOnData)
                    {
                        if (touch.Location.Y > Model.ActiveAreaHeight)
                            Model.ActiveAreaHeight = touch.Location.Y;
                    }

                    // Default marker is square, 3.5% of the smaller virtual side in view units.
                    // For example, virtual 1000x500 at scaling 0.8 gives 0.8*500*0.035 = 14.
                    var canvasWidth = virtualWidth < virtualHeight ? scaling*virtualWidth*0.035 : scaling*virtualHeight*0.035;
                    var canvasHeight = canvasWidth;
                    // TrySetCanvasItemSize can only enlarge the default, never shrink it.
                    if (Model.IsTouchSizingEnabled)
                    {
                        TrySetCanvasItemSize(touch.Size, Model.DevicePhysicalWidth, Model.DevicePhysicalHeight, ref canvasWidth, ref canvasHeight);
                    }

                    // TouchEventToStatus throws for an unlisted event value, which would abort the
                    // whole batch.
                    var status = TouchEventToStatus(touch.Event);

                    var item = new CanvasItemViewModel(
                        touch.Id,
                        touch.Location,
                        touch.Size,
                        canvasWidth,
                        canvasHeight,
                        offsetX,
                        offsetY,
                        scaling,
                        color,
                        DateTime.UtcNow,
                        InteractionType.Touch.ToString(),
                        InteractionType.Touch,
                        status);

                    list.Add(item);
                }
                // Lighting follows only touch data, after all touch markers are built.
                if (visualFeedbackEnabled)
                {
                    UpdateLighting(trackingData);
                }
            }

            // Gestures go through the same colour, resize and sizing steps, using the origin as
            // the location and SizeX/SizeY as the size.
            if (gestureData != null)
            {
                foreach (var gesture in gestureData.Gestures)
                {
                    var color = System.Windows.Media.Colors.Teal;
                    var id = gesture.Id;
                    while (id >= Colors.Length)
                    {
                        id -= Colors.Length;
                    }

                    color = Colors[id];

                    if (Model.ResizeActiveAreaWidthOnData &&
                        gesture.OriginX > Model.ActiveAreaWidth)
                    {
                        Model.ActiveAreaWidth = gesture.OriginX;
                    }

                    if (Model.ResizeActiveAreaHeightOnData &&
                        gesture.OriginY > Model.ActiveAreaHeight)
                    {
                        Model.ActiveAreaHeight = gesture.OriginY;
                    }

                    var width = virtualWidth < virtualHeight ? scaling * virtualWidth * 0.035 : scaling * virtualHeight * 0.035;
                    var height = width;
                    if (Model.IsTouchSizingEnabled)
                    {
                        TrySetCanvasItemSize(new Vector3D(gesture.SizeX, gesture.SizeY, 0), Model.DevicePhysicalWidth, Model.DevicePhysicalHeight, ref width, ref height);
                    }

                    var status = GestureStatusToStatus(gesture.Status);
                    // Flick gestures are always shown as Start, whatever status the device
                    // reported.
                    if (gesture.Type == GestureType.FlickLeft || gesture.Type == GestureType.FlickRight)
                        status = Status.Start;

                    var item = new CanvasItemViewModel(
                        gesture.Id,
                        new Vector3D(gesture.OriginX, gesture.OriginY, 0),
                        new Vector3D(gesture.SizeX, gesture.SizeY, 0),
                        width,
                        height,
                        offsetX,
                        offsetY,
                        scaling,
                        color,
                        DateTime.UtcNow,
                        string.Format("{0}", gesture.Type),
                        InteractionType.Gesture,
                        status);

                    list.Add(item);
                }
            }

            // Empty batches are not raised.
            if (list.Any())
                NewData.Raise(this, new NewDataEventArgs(list));
        }

        /// <summary>
        /// Updates which touch ids sit on which LED, under the same lock that SendLightingDelta
        /// takes. Down adds the id to the LED under the touch. Move first removes the id from every
        /// LED, then adds it to the current one. Up only removes it. First throws if
        /// CurrentTouchState has no entry for the LED id returned.
        /// </summary>
        private void UpdateLighting(ITrackingData trackingData)
        {
            lock (Model.LightingDeviceProfile.CurrentTouchState)
            {
                foreach (var trackedObject in trackingData.Touches)
                {
                    var ledId = -1;
                    // The casts truncate the coordinates toward zero before the LED lookup.
                    ledId = GetVisableLedFromPosition((int) trackedObject.Location.X, (int) trackedObject.Location.Y);
                    switch (trackedObject.Event)
                    {
                        case TouchEvent.Down:
                            Model.LightingDeviceProfile.CurrentTouchState.First(t => t.Id == ledId).TouchIds.Add(trackedObject.Id);
                            break;
                        case TouchEvent.Move:
                            foreach (var ledState in Model.LightingDeviceProfile.CurrentTouchState.Where(ledState => ledState.TouchIds.Contains(trackedObject.Id)))
                            {
                                ledState.TouchIds.RemoveAll(id => id == trackedObject.Id);
                            }

                            Model.LightingDeviceProfile.CurrentTouchState.First(t => t.Id == ledId).TouchIds.Add(trackedObject.Id);

                            break;
                        case TouchEvent.Up:
                            foreach (var ledState in Model.LightingDeviceProfile.CurrentTouchState.Where(ledState => ledState.TouchIds.Contains(trackedObject.Id)))
                            {
                                ledState.TouchIds.RemoveAll(id => id == trackedObject.Id);
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Body of the long-running task. It wakes about every millisecond and does work at most
        /// once per 60 ms. Under the lock it finds LEDs holding a touch id absent from the last
        /// snapshot (to activate) and LEDs that had touches but now have none (to deactivate), then
        /// rebuilds the snapshot. The device calls happen after the lock is released, so
        /// UpdateLighting is not blocked while they run.
        /// </summary>
        private void SendLightingDelta()
        {
            while (sendLightingRunning)
            {
                Thread.Sleep(1);
                // For example, with the last update at 120 ms and elapsed time 150 ms the pass is
                // skipped; at 180 ms it proceeds.
                if (stopWatch.ElapsedMilliseconds - lastLightingUpdate < 60)
                    continue;

                lastLightingUpdate = stopWatch.ElapsedMilliseconds;
                var ledsToDeactivate = new List<int>();
                var ledToChange = new List<Tuple<int, byte[]>>();
                lock (Model.LightingDeviceProfile.CurrentTouchState)
                {
                    foreach (var ledState in Model.LightingDeviceProfile.CurrentTouchState)
                    {
                        foreach (var touchId in ledState.TouchIds)
                        {
                            if (Model.LightingDeviceProfile.LastTouchState.First(t => t.Id == ledState.Id).TouchIds.All(t => t != touchId))
                            {
                                ledToChange.Add(Tuple.Create(ledState.Id, TouchIdToColorBytes(touchId)));
                            }
                        }
                    }

                    foreach (var ledState in Model.LightingDeviceProfile.LastTouchState)
                    {
                        if (ledState.TouchIds.Any() && !Model.LightingDeviceProfile.CurrentTouchState.First(t => t.Id == ledState.Id).TouchIds.Any())
                        {
                            ledsToDeactivate.Add(ledState.Id);
                        }
                    }

                    // LastTouchState is replaced by entries built from the current state, so the
                    // next pass diffs against this moment.
                    Model.LightingDeviceProfile.LastTouchState.Clear();
                    Model.LightingDeviceProfile.LastTouchState.AddRange(
                        Model.LightingDeviceProfile.CurrentTouchState.Select(t => new LedTouchState(t.Id, t.TouchIds)));
                }

                // One ActivateLeds call per LED and new touch id, so an LED that gains two touches
                // is activated twice.
                foreach (var ledToChange1 in ledToChange)
                {
                    Model.LightingDeviceProfile.ActivateLeds(new byte[] { 0xFF, 0x00, 0x00 }, 1.0f , new[] { ledToChange1.Item1 });
                }

                if(ledsToDeactivate.Any())
                    Model.LightingDeviceProfile.DeactivateLeds(1.0f, ledsToDeactivate);

            }
        }

        /// <summary>
        /// Ids past the palette map to black instead of wrapping as in OnData, so id 12 gives
        /// 0,0,0.
        /// </summary>
        private byte[] TouchIdToColorBytes(int id)
        {
            var color = System.Windows.Media.Colors.Black;
            if (id < Colors.Length)
            {
                color = Colors[id];
            }
            return new byte[] { color.R, color.G, color.B};
        }

        /// <summary>
        /// Delegates the position-to-LED lookup to the lighting profile.
        /// </summary>
        private int GetVisableLedFromPosition(int xPosition, int yPosition)
        {
            return Model.LightingDeviceProfile.GetVisableLedFromPosition(xPosition, yPosition);
        }

        /// <summary>
        /// Fits the virtual area into the view while keeping its aspect ratio. For example, a view
        /// of 800x400 (ratio 2) and a virtual area of 1000x1000 (ratio 1) take the first branch:
        /// scaling = 400/1000 = 0.4, offsetX = (800 - 400)/2 = 200, offsetY = 0. A zero view size
        /// returns before any division.
        /// </summary>
        private void UpdateScalingAndOffset()
        {
            if (viewWidth == 0 || viewHeight == 0)
            {
                return;
            }

            InvokeOnUIThread(() =>
            {
                deviceBoundsViewModels.Clear();
                var viewAspectRatio = ViewWidth / ViewHeight;
                var virtualAspectRatio = VirtualWidth / VirtualHeight;
                if (viewAspectRatio > virtualAspectRatio)
                {
                    scaling = ViewHeight / VirtualHeight;
                    offsetY = 0;
                    offsetX = (ViewWidth - (VirtualWidth * scaling)) / 2;
                }
                else
                {
                    scaling = ViewWidth / VirtualWidth;
                    offsetX = 0;
                    offsetY = (ViewHeight - (VirtualHeight * scaling)) / 2;
                }

                UpdateDeviceBoundsViewModel();
            });
        }

        /// <summary>
        /// Adds the scaled active area as a view rectangle; the example above gives 400x400 at
        /// (200, 0).
        /// </summary>
        private void UpdateDeviceBoundsViewModel()
        {
            var width = virtualWidth*scaling;
            var height = virtualHeight*scaling;
            deviceBoundsViewModels.Add(new DeviceBoundsViewModel
            {
                X = offsetX,
                Y = offsetY,
                Width = width,
                Height = height
            });
        }

        /// <summary>
        /// Converts a physical size to view units: size over physical device size gives a fraction
        /// of the device, times the virtual size and scaling. If only one axis is usable, that
        /// axis's value is used for both, giving a square. For example, size.X 10 on a 100-wide
        /// device, VirtualWidth 1000 and scaling 0.4 give 40, which beats a default of 14. With no
        /// usable axis, or on a null or zero physical size, the refs are left unchanged.
        /// </summary>
        private void TrySetCanvasItemSize(Vector3D size, int? devicePhysicalWidth, int? devicePhysicalHeight, ref double width, ref double height)
        {
            var sizeRatio = new Vector3D(0,0,0);
            var useSizeX = devicePhysicalWidth.HasValue && devicePhysicalWidth > 0 && size.X > 0;
            var useSizeY = devicePhysicalHeight.HasValue && devicePhysicalHeight > 0 && size.Y > 0;
            if (useSizeX || useSizeY)
            {
                sizeRatio.X = useSizeX ? size.X/devicePhysicalWidth.Value : size.Y/devicePhysicalHeight.Value;
                sizeRatio.Y = useSizeY ? size.Y/devicePhysicalHeight.Value : size.X/devicePhysicalWidth.Value;
                
                var w = useSizeX ? sizeRatio.X * VirtualWidth * scaling : sizeRatio.Y * VirtualHeight * scaling;
                var h = useSizeY ? sizeRatio.Y * VirtualHeight * scaling : sizeRatio.X * VirtualWidth * scaling;

                width = Math.Max(width, w);
                height = Math.Max(height, h);
            }
        }
        
        #region Event Handlers

        /// <summary>
        /// Model area changes flow into the virtual size setters, which rescale.
        /// </summary>
        private void OnActiveAreaWidthChanged(object sender, EventArgs e)
        {
            VirtualWidth = Model.ActiveAreaWidth;
        }

        private void OnActiveAreaHeightChanged(object sender, EventArgs e)
        {
            VirtualHeight = Model.ActiveAreaHeight;
        }

        /// <summary>
        /// Enabling starts a new lighting task with a fresh stopwatch and zero last-update time;
        /// disabling only clears the flag, and the loop exits on its next check.
        /// </summary>
        private void OnIsFeedbackEnabledChanged(object sender, EventArgs e)
        {
            visualFeedbackEnabled = Model.IsVisualFeedbackEnabled;
            if (!Model.IsVisualFeedbackEnabled)
            {
                sendLightingRunning = false;
            }
            else
            {
                sendLightingRunning = true;
                stopWatch = Stopwatch.StartNew();
                lastLightingUpdate = 0;
                sendLightingUpdateTask = Task.Factory.StartNew(SendLightingDelta, TaskCreationOptions.LongRunning);
            }
        }

        /// <summary>
        /// Channel callbacks are attached only once view services are initialized.
        /// </summary>
        protected override void OnViewServicesInitialized()
        {
            base.OnViewServicesInitialized();
            SetupVisualization();
        }
        /// <summary>
        /// Second channel callback. A null source channel leaves DataFormatDescriptor null.
        /// </summary>
        private void OnDataFormatDescriptorChanged(VirtualChannel virtualChannel)
        {
            var descriptor = virtualChannel.GetVirtualSourceChannel();
            DataFormatDescriptor = descriptor?.DataFormatDescriptor;
        }

        /// <summary>
        /// IsChannelInCorrectMode reads through to the model, so its binding is refreshed here.
        /// </summary>
        private void OnVirtualSourceChannelIsActiveChanged(object sender, EventArgs e)
        {
            NotifyPropertyChanged(nameof(IsChannelInCorrectMode));
        }

        /// <summary>
        /// Looks only at the first source channel. If it is recorded, data counts as live while it
        /// is not playing, and PlayingChanged keeps that current; any other source is always live.
        /// </summary>
        protected virtual void OnSetupVisualization()
        {
            var recordedChannel = Model.VirtualChannelsComponent.GetVirtualSourceChannels().FirstOrDefault() as IRecordedVirtualChannel;
            if (recordedChannel != null)
            {
                RecordedChannelVisualizer = true;
                IsDataLive = !recordedChannel.IsPlaying;
                recordedChannel.PlayingChanged += RecordedChannelOnPlayingChanged;
            }
            else
            {
                RecordedChannelVisualizer = false;
                IsDataLive = true;
            }
        }

        /// <summary>
        /// Re-reads the first source channel, because the sender is not used.
        /// </summary>
        private void RecordedChannelOnPlayingChanged(object sender, EventArgs eventArgs)
        {
            var recordedChannel = Model.VirtualChannelsComponent.GetVirtualSourceChannels().FirstOrDefault() as IRecordedVirtualChannel;
            if (recordedChannel != null)
            {
                IsDataLive = !recordedChannel.IsPlaying;
            }
        }

        /// <summary>
        /// Undoes the PlayingChanged subscription made in OnSetupVisualization.
        /// </summary>
        protected virtual void OnTeardownVisualization()
        {
            var recordedChannel = Model.VirtualChannelsComponent.GetVirtualSourceChannels().FirstOrDefault() as IRecordedVirtualChannel;
            if (recordedChannel != null)
            {
                recordedChannel.PlayingChanged -= RecordedChannelOnPlayingChanged;
            }
        }

        /// <summary>
        /// Registers OnData and the descriptor handler on every subscribed channel, skipping null
        /// entries.
        /// </summary>
        private void SubscribeToChannels()
        {
            foreach (var virtualSourceChannel in Model.VirtualChannelsComponent.SubscribedVirtualChannels)
            {
                virtualSourceChannel?.SetCallbacks(OnData, OnDataFormatDescriptorChanged);
            }
        }

        /// <summary>
        /// Passing nulls clears both callbacks. The backing field is reset directly, so no change
        /// notification is raised for DataFormatDescriptor.
        /// </summary>
        private void UnsubscribeFromChannel()
        {
            dataFormatDescriptor = null;
            foreach (var virtualSourceChannel in Model.VirtualChannelsComponent.SubscribedVirtualChannels)
            {
                virtualSourceChannel?.SetCallbacks(null, null);
            }
        }

        /// <summary>
        /// Callbacks are attached before OnSetupVisualization reads the recorded-channel state.
        /// </summary>
        private void SetupVisualization()
        {
            SubscribeToChannels();
            OnSetupVisualization();
        }

        /// <summary>
        /// Runs in the reverse order of SetupVisualization.
        /// </summary>
        private void TeardownVisualization()
        {
            OnTeardownVisualization();
            UnsubscribeFromChannel();
        }

        /// <summary>
        /// Runs before the source channel is swapped, while GetVirtualSourceChannels still returns
        /// the old channel whose handler must be detached.
        /// </summary>
        private void OnVirtualSourceChannelChanging(object sender, EventArgs e)
        {
            var recordedChannel = Model.VirtualChannelsComponent.GetVirtualSourceChannels().FirstOrDefault() as IRecordedVirtualChannel;
            if (recordedChannel != null)
            {
                recordedChannel.PlayingChanged -= RecordedChannelOnPlayingChanged;
            }
            TeardownVisualization();
        }

        /// <summary>
        /// Rebuilds callbacks and live state for the new channel and refreshes the mode binding.
        /// </summary>
        private void OnVirtualSourceChannelChanged(object sender, EventArgs e)
        {
            SetupVisualization();
            NotifyPropertyChanged(nameof(IsChannelInCorrectMode));
        }

        private void OnVirtualSourceDeviceChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Drops channel callbacks before the source device switches.
        /// </summary>
        private void OnVirtualSourceDeviceChanging(object sender, EventArgs e)
        {
            TeardownVisualization();
        }

        /// <summary>
        /// Refreshes the model's properties each time the document becomes active.
        /// </summary>
        private void OnDocumentActivatedChanged(object sender, EventArgs e)
        {
            if (DocumentViewModel.IsActive)
            {
                Model.UpdateProperties();
            }
        }

        /// <summary>
        /// Maps touch events to marker status; an unlisted value throws.
        /// </summary>
        private Status TouchEventToStatus(TouchEvent touchEvent)
        {
            switch (touchEvent)
            {
                case TouchEvent.Down:
                    return Status.Start;
                case TouchEvent.Move:
                    return Status.Update;
                case TouchEvent.Up:
                    return Status.Stop;
                case TouchEvent.Error:
                    return Status.Invalid;
                default:
                    throw new ArgumentOutOfRangeException(nameof(touchEvent), touchEvent, null);
            }
        }

        /// <summary>
        /// Gestures have no mapping to Invalid; an unlisted status throws.
        /// </summary>
        private Status GestureStatusToStatus(GestureStatus gestureStatus)
        {
            switch (gestureStatus) {
                case GestureStatus.Start:
                    return Status.Start;
                case GestureStatus.Update:
                    return Status.Update;
                case GestureStatus.End:
                    return Status.Stop;
                default:
                    throw new ArgumentOutOfRangeException(nameof(gestureStatus), gestureStatus, null);
            }
        }
        #endregion
    }

    /// <summary>
    /// View-space rectangle of the scaled active area, with X and Y as its top-left corner.
    /// </summary>
    public class DeviceBoundsViewModel
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
    }

    /// <summary>
    /// One marker for one touch or gesture sample, with the view transform captured at creation so
    /// later rescales do not move it.
    /// </summary>
    public class CanvasItemViewModel
    {
        internal readonly double offsetX;
        internal readonly double offsetY;
        internal readonly double scaling;
        
        public CanvasItemViewModel(int id, Vector3D location, Vector3D size, double width, double height, double offsetX, double offsetY, double scaling, Color color, DateTime timestamp,
            string descriptionText, InteractionType interactionType, Status status)
        {
            Id = id;
            this.offsetX = offsetX;
            this.offsetY = offsetY;
            this.scaling = scaling;
            Color = color;
            Timestamp = timestamp;
            Width = width;
            Height = height;
            Location = location;
            Size = size;
            DescriptionText = descriptionText;
            InteractionType = interactionType;
            Status = status;
        }

        public int Id { get; }
        public Color Color { get; }
        public DateTime Timestamp { get; }
        /// <summary>
        /// X and Y are the top-left corner that centres the marker on the sample. For example,
        /// scaling 0.4, Location.X 500, offsetX 200 and Width 40 give 0.4*500 + 200 - 20 = 380.
        /// </summary>
        public double X { get { return scaling*Location.X + offsetX - Width/2; } }
        public double Y { get { return scaling*Location.Y + offsetY - Height/2; } }
        public double Width { get; }
        public double Height { get; }
        public string DescriptionText { get; }
        public Vector3D Location { get; }
        public Vector3D Size { get; }
        public InteractionType InteractionType { get; }
        public Status Status { get; }
    }
}
