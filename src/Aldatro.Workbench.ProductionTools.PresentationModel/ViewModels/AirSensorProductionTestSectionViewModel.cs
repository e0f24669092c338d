/*
 * Drives the live view of the air sensor production test. It turns tracking frames from the model
 * into current touch markers and a growing trail, shows status and result texts, and draws
 * valid-touch bands for the latest result. Ondata buffers frames under a lock while the test runs,
 * and a 30 ms timer moves them to the UI thread through DrawView. One scaling factor and two
 * offsets map sensor coordinates into the view; they are recomputed whenever the view or virtual
 * size changes, and the drawn items are then rebuilt. Model events for status, results and device
 * connection update text properties, whose change notifications go through InvokeOnUIThread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Timers;
using Aldatro.Workbench.Framework.PresentationModel.ViewModels;
using Aldatro.Workbench.ProductionTools.Model;
using Aldatro.Common.Model;

namespace Aldatro.Workbench.ProductionTools.PresentationModel.ViewModels
{
    /// <summary>
    /// NonShared makes MEF create a separate instance for each import, so each section gets its own
    /// buffers and timer.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class AirSensorProductionTestSectionViewModel : SectionViewModelBase<AirSensorProductionTestProjectItem>
    {
        /// <summary>
        /// Latest result received; reset to null on Running or Idle, and SetupValidTouchArea draws
        /// nothing while it is null.
        /// </summary>
        private AirSensorProductionTestResult recentProductionTestResult;
        /// <summary>
        /// A System.Timers.Timer raises Elapsed on a thread-pool thread, which is why DrawView
        /// hands its collection work to InvokeOnUIThread.
        /// </summary>
        private Timer updateViewTimer;

        /// <summary>
        /// Size of the drawing surface in view units.
        /// </summary>
        private double viewWidth;
        private double viewHeight;
        /// <summary>
        /// Size of the sensor's active area in sensor coordinates, read from Model.ActiveArea.
        /// </summary>
        private double virtualWidth;
        private double virtualHeight;

        /// <summary>
        /// View units per sensor unit and the margins that centre the scaled area; set only by
        /// UpdateScalingAndOffset and copied into each marker when it is created.
        /// </summary>
        private double scaling;
        private double offsetX;
        private double offsetY;

        public string ProductionTestStatusText { get; private set; } = "";
        public string DeviceStatusText { get; private set; } = "";
        public Color DeviceStatusTextColor { get; private set; } = Colors.Red;

        public AirSensorProductionTestSectionViewModel() : base(null, null, "Test")
        {

        }

        private readonly ObservableCollection<DeviceBoundsViewModel> deviceBoundsViewModels = new ObservableCollection<DeviceBoundsViewModel>();
        private readonly ObservableCollection<SubArea> subAreas = new ObservableCollection<SubArea>();
        private readonly ObservableCollection<TrackingTouchViewModel> touchViewModels = new ObservableCollection<TrackingTouchViewModel>();
        private readonly ObservableCollection<TrackingTouchTrailViewModel> trailViewModels = new ObservableCollection<TrackingTouchTrailViewModel>();

        /// <summary>
        /// Frames received since the last DrawView; touched by the data thread, the timer thread
        /// and status handling, so every access locks the list itself.
        /// </summary>
        private List<ITrackingData> bufferedTouches = new List<ITrackingData>();

        /// <summary>
        /// Each of the four size setters passes UpdateScalingAndOffset to SetPropertyBackingField
        /// as its callback.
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

        public AirSensorProductionTestStatus ProductionTestStatus => Model.ProductionTestStatus;

        public IEnumerable<DeviceBoundsViewModel> DeviceBoundsViewModels => deviceBoundsViewModels;

        public IEnumerable<SubArea> SubAreas => subAreas;

        public IEnumerable<TrackingTouchViewModel> TouchViewModels => touchViewModels;

        public IEnumerable<TrackingTouchTrailViewModel> TrailViewModels => trailViewModels;

        public Color ProductionTestStatusTextColor { get; private set; }

        /// <summary>
        /// updateViewTimer is created only in OnSubscribeToModel, so that must have run first; Stop
        /// then Start restarts the timer, and the first UpdateTrailViewModels call starts the
        /// trail-trimming loop.
        /// </summary>
        protected override void OnViewServicesAvailable()
        {
            base.OnViewServicesAvailable();

            InvokeOnUIThread(() => UpdateTrailViewModels());

            updateViewTimer.Stop();
            updateViewTimer.Start();
        }

        protected override void OnSubscribeToModel()
        {
            base.OnSubscribeToModel();

            // With AutoReset true, Elapsed fires every 30 ms until stopped, and each tick flushes
            // the frame buffer.
            updateViewTimer = new Timer(30)
            {
                AutoReset = true
            };
            updateViewTimer.Elapsed += OnUpdateViewTimerElapsed;

            // Going through the setters lets the mapping be recomputed once the view size is also
            // known.
            VirtualWidth = Model.ActiveArea.X;
            VirtualHeight = Model.ActiveArea.Y;

            Model.OnData += Ondata;
            Model.ProductionTestStatusChanged += OnProductionTestStatusChanged;
            Model.NewProductionTestResult += OnNewProductionTestResult;

            Model.ZForceGadgetConnected += OnZForceGadgetConnected;
            Model.ZForceGadgetDisconnected += OnZForceGadgetDisconnected;
            Model.UpdateStatusText += OnUpdateStatusText;

            UpdateTestStatusText();

            // Reports no device unless the virtual source is a ZForceDigitizer; a null from either
            // call also counts as no device.
            var x = Model.VirtualChannelsComponent.GetVirtualSourceDevice() as Workbench.Framework.Model.GadgetModel.IVirtualZForceDevice;
            if (x?.GetZForceDevice() is Aldatro.Common.ZForce.Communication.ZForceDigitizer == false)
            {
                DeviceStatusText = "No Device Connected";
                DeviceStatusTextColor = Colors.Red;

                InvokeOnUIThread(() =>
                {
                    NotifyPropertyChanged(nameof(DeviceStatusText));
                    NotifyPropertyChanged(nameof(DeviceStatusTextColor));
                });
            }
        }

        protected override void OnUnsubscribeFromModel()
        {
            base.OnUnsubscribeFromModel();

            // Removes each subscription made in OnSubscribeToModel, so the model stops calling
            // into this instance.
            Model.OnData -= Ondata;
            Model.ProductionTestStatusChanged -= OnProductionTestStatusChanged;
            Model.NewProductionTestResult -= OnNewProductionTestResult;

            Model.ZForceGadgetConnected -= OnZForceGadgetConnected;
            Model.ZForceGadgetDisconnected -= OnZForceGadgetDisconnected;
            Model.UpdateStatusText -= OnUpdateStatusText;
        }


        private void OnUpdateViewTimerElapsed(object sender, ElapsedEventArgs e)
        {
            DrawView();
        }

        /// <summary>
        /// Swaps the buffered frames out under the lock so the data thread can keep adding while
        /// the UI work runs, and returns early when nothing arrived since the last tick.
        /// </summary>
        private void DrawView()
        {
            ITrackingData[] tempTouches = new ITrackingData[0];
            lock (bufferedTouches)
            {
                if (!bufferedTouches.Any()) return;
                tempTouches = bufferedTouches.ToArray();
                bufferedTouches.Clear();
            }

            InvokeOnUIThread(() =>
            {
                // Each frame replaces the current markers, so after the loop touchViewModels shows
                // only the newest frame, while the trail gains an entry for every drawn touch of
                // every frame.
                foreach (var touch in tempTouches)
                {
                    touchViewModels.Clear();
                    var newtouches = new List<TrackingTouchViewModel>();
                    foreach (var @new in touch.Touches)
                    {
                        // Lifted or cancelled touches get no marker, so they vanish from the
                        // current view.
                        if (@new.Event == TouchEvent.Up || @new.Event == TouchEvent.Cancel)
                            continue;

                        var c = Colors.White;
                        // The model's active touch is drawn white and every other touch red.
                        if (@new.Id != Model.ActiveTouchId)
                        {
                            c = Colors.Red;
                        }
                        // Marker size is 1% of the smaller virtual dimension in view units; e.g.
                        // virtual 400 x 300 with scaling 2 gives 2 * 300 * 0.01 = 6.
                        double width = virtualWidth < virtualHeight ? scaling * virtualWidth * 0.01 : scaling * virtualHeight * 0.01;
                        double height = width;
                        var tmp = new TrackingTouchViewModel(@new, width, height, scaling, c, DateTime.UtcNow, offsetX, offsetY);
                        touchViewModels.Add(tmp);
                        newtouches.Add(tmp);
                    }
                    foreach (var item in touchViewModels)
                    {
                        var trail = new TrackingTouchTrailViewModel(item);
                        trailViewModels.Add(trail);
                    }
                }
            });
        }


        /// <summary>
        /// Runs on whatever thread the model raises OnData on; only tracking frames received while
        /// the test is Running are kept for drawing.
        /// </summary>
        private void Ondata(object sender, OnDataEventArgs e)
        {
            if (!(e.Data is ITrackingData data))
                return;

            if (Model.ProductionTestStatus != AirSensorProductionTestStatus.Running)
                return;

            lock (bufferedTouches)
            {
                bufferedTouches.Add(data);
            }
        }

        /// <summary>
        /// This early return also skips DrawView, so frames still in the buffer are not drawn for
        /// that failure.
        /// </summary>
        private void OnProductionTestStatusChanged(object sender, ProductionTestStatusChangedEventArgs e)
        {
            if (e.Status == AirSensorProductionTestStatus.Failed
                && ProductionTestStatusText.Contains("Failed")
                && DeviceStatusText.Equals("No Device Connected"))
            {
                // Prevent overwriting failed text
                return;
            }

            UpdateTestStatusText();

            switch (e.Status)
            {
                // A new or idle test drops the previous result, the drawing and any unflushed
                // frames; collections are cleared on the UI thread, the buffer here under its
                // lock.
                case AirSensorProductionTestStatus.Running:
                case AirSensorProductionTestStatus.Idle:
                    recentProductionTestResult = null;
                    InvokeOnUIThread(delegate
                    {
                        touchViewModels.Clear();
                        trailViewModels.Clear();
                        subAreas.Clear();
                    });

                    lock (bufferedTouches)
                    {
                        bufferedTouches.Clear();
                    }
                    break;

                // Flushes frames buffered since the last timer tick, so the final touches of the
                // run are drawn.
                case AirSensorProductionTestStatus.Failed:
                case AirSensorProductionTestStatus.Succeeded:
                    DrawView();
                    break;

                // Re-reads the active area from the model, and the setters then recompute the
                // mapping.
                case AirSensorProductionTestStatus.Warming:
                    VirtualWidth = Model.ActiveArea.X;
                    VirtualHeight = Model.ActiveArea.Y;
                    break;
            }
        }

        private void OnNewProductionTestResult(object sender, NewProductionTestResultEventArgs e)
        {
            // Stored before SetupValidTouchArea is scheduled, since that method draws nothing
            // while this field is null.
            recentProductionTestResult = e.TestResult;
            UpdateTestResultStatusText(e.TestResult);

            InvokeOnUIThread(() =>
            {
                SetupValidTouchArea(e.TestResult);
            });
        }

        private void OnZForceGadgetDisconnected(object sender, EventArgs e)
        {
            DeviceStatusText = "No Device Connected";
            DeviceStatusTextColor = Colors.Red;

            InvokeOnUIThread(() =>
            {
                NotifyPropertyChanged(nameof(DeviceStatusText));
                NotifyPropertyChanged(nameof(DeviceStatusTextColor));
            });
        }

        private void OnZForceGadgetConnected(object sender, EventArgs e)
        {
            // Clears the text only when it is exactly the disconnect message, so a text set by
            // OnUpdateStatusText survives a reconnect; the colour is left unchanged.
            if(DeviceStatusText.Equals("No Device Connected"))
            {
                DeviceStatusText = "";

                InvokeOnUIThread(() =>
                {
                    NotifyPropertyChanged(nameof(DeviceStatusText));
                });
            }
        }

        private void OnUpdateStatusText(object sender, UpdateStatusTextEventArgs e)
        {
            DeviceStatusText = e.Text;
            DeviceStatusTextColor = e.Color;

            InvokeOnUIThread(() =>
            {
                NotifyPropertyChanged(nameof(DeviceStatusText));
                NotifyPropertyChanged(nameof(DeviceStatusTextColor));
            });
        }

        /// <summary>
        /// Fail lists each index in TestResultIndexes under "Continue", and Failed lists them under
        /// the failure heading; e.g. indexes 2 and 5 give the heading, then lines "2. " and "5. "
        /// followed by the model's texts. Each index must be valid for
        /// Model.ProductionTestStatusTexts.
        /// </summary>
        private void UpdateTestResultStatusText(AirSensorProductionTestResult result)
        {
            switch (result.Status)
            {
                case AirSensorProductionTestStatus.Fail:
                    string nextActions = "Continue\n";
                    foreach (int index in result.TestResultIndexes)
                    {
                        nextActions += $"{index}. {Model.ProductionTestStatusTexts[index]}\n";
                    }
                    ProductionTestStatusText = nextActions;
                    ProductionTestStatusTextColor = Colors.White;
                    break;

                case AirSensorProductionTestStatus.Succeeded:
                    ProductionTestStatusText = "Production Test Passed!";
                    ProductionTestStatusTextColor = Colors.Green;
                    break;

                case AirSensorProductionTestStatus.Failed:
                    string failedText = "Production Test Failed!\n";
                    foreach (int index in result.TestResultIndexes)
                    {
                        failedText += $"{index}. {Model.ProductionTestStatusTexts[index]}\n";
                    }
                    ProductionTestStatusText = failedText;
                    ProductionTestStatusTextColor = Colors.Red;
                    break;

                // Other statuses change nothing and raise no notification.
                default:
                    return;
            }

            InvokeOnUIThread(() =>
            {
                NotifyPropertyChanged(nameof(ProductionTestStatusText));
                NotifyPropertyChanged(nameof(ProductionTestStatusTextColor));
            });
        }

        private void UpdateTestStatusText()
        {
            // Connecting, Warming and Updating keep the previous text, and result statuses are
            // left to UpdateTestResultStatusText, so its list is not overwritten here.
            switch (ProductionTestStatus)
            {
                case AirSensorProductionTestStatus.Idle:
                    ProductionTestStatusText = "";
                    ProductionTestStatusTextColor = Colors.White;
                    break;

                case AirSensorProductionTestStatus.Connecting:
                case AirSensorProductionTestStatus.Warming:
                case AirSensorProductionTestStatus.Updating:
                    return;

                case AirSensorProductionTestStatus.Running:
                    ProductionTestStatusText = "Running...";
                    ProductionTestStatusTextColor = Colors.White;
                    break;

                case AirSensorProductionTestStatus.Redo:
                    // Places the model's own status text below the redo prompt.
                    ProductionTestStatusText = $"Redo Test!\n{Model.ProductionTestStatusText}";
                    ProductionTestStatusTextColor = Colors.Yellow;
                    break;

                case AirSensorProductionTestStatus.Validating:
                    ProductionTestStatusText = "Validating...";
                    ProductionTestStatusTextColor = Colors.White;
                    break;

                case AirSensorProductionTestStatus.Fail:
                case AirSensorProductionTestStatus.Succeeded:
                case AirSensorProductionTestStatus.Failed:
                    return;

                default:
                    return;
            }

            InvokeOnUIThread(() =>
            {
                NotifyPropertyChanged(nameof(ProductionTestStatusText));
                NotifyPropertyChanged(nameof(ProductionTestStatusTextColor));
            });
        }

        /// <summary>
        /// Fits the virtual area into the view while keeping its aspect ratio, and centres it along
        /// the axis with spare room; nothing is computed while either view dimension is zero.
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

                var viewAreaRatioXY = ViewWidth / ViewHeight;
                var virtualAreaRatioXY = VirtualWidth / VirtualHeight;
                // View relatively wider: fit the height and centre horizontally; e.g. view 800 x
                // 400 and virtual 400 x 300 give scaling 4/3, offsetX (800 - 533.3) / 2 = 133.3
                // and offsetY 0.
                if (viewAreaRatioXY > virtualAreaRatioXY)
                {
                    scaling = ViewHeight / VirtualHeight;
                    offsetY = 0;
                    offsetX = (ViewWidth - VirtualWidth * scaling) / 2.0;
                }
                else
                {
                    scaling = ViewWidth / VirtualWidth;
                    offsetX = 0;
                    offsetY = (ViewHeight - VirtualHeight * scaling) / 2.0;
                }

                // Drawn items hold view coordinates from the old mapping, so sub areas, trails and
                // device bounds are rebuilt here.
                SetupValidTouchArea(recentProductionTestResult);
                RescaleTrailingItems();
                UpdateDeviceBoundsViewModel();
            });
        }

        /// <summary>
        /// Adds the outline of the whole active area in view coordinates; the caller clears the
        /// collection first, so it holds one entry.
        /// </summary>
        private void UpdateDeviceBoundsViewModel()
        {
            var scaledActiveX = VirtualWidth * scaling;
            var scaledActiveY = VirtualHeight * scaling;

            deviceBoundsViewModels.Add(new DeviceBoundsViewModel()
            {
                X = offsetX,
                Y = offsetY,
                Width = scaledActiveX,
                Height = scaledActiveY
            });
        }

        /// <summary>
        /// Three bands centred vertically on TouchStatistics.Mean: a middle band between the edge
        /// strips with height 2 * TouchTestThreshold, and left and right strips
        /// TouchTestEdgeDistance wide with height 2 * TouchTestEdgeThreshold; e.g. VirtualWidth 400
        /// and edge distance 50 put the middle at x 50 width 300, left at 0 and right at 350.
        /// </summary>
        private void SetupValidTouchArea(AirSensorProductionTestResult result)
        {
            // Callers pass either recentProductionTestResult or the result just stored in it.
            if (recentProductionTestResult == null || result.TouchStatistics == null)
                return;

            subAreas.Clear();
            AddSubArea(result, "middle", VirtualWidth - Model.TouchTestEdgeDistance * 2, Model.TouchTestThreshold * 2, Model.TouchTestEdgeDistance);
            AddSubArea(result, "left", Model.TouchTestEdgeDistance, Model.TouchTestEdgeThreshold * 2, 0);
            AddSubArea(result, "right", Model.TouchTestEdgeDistance, Model.TouchTestEdgeThreshold * 2, VirtualWidth - Model.TouchTestEdgeDistance);
        }

        private void AddSubArea(AirSensorProductionTestResult result, string title, double areaWidth, double areaHeight, double xOffset)
        {
            // Converts the band from sensor to view coordinates; e.g. mean 150, areaHeight 20,
            // scaling 2 and offsetY 10 give y 140, Y 290 and Height 40.
            var y = result.TouchStatistics.Mean - areaHeight / 2;
            var subArea = new SubArea(title);
            {
                subArea.Height = areaHeight * scaling;
                subArea.Width = areaWidth * scaling;
                subArea.X = offsetX + xOffset * scaling;
                subArea.Y = y * scaling + offsetY;
                // Translucent green when TestResultIndex is 0, translucent red otherwise.
                subArea.Color = result.TestResultIndex == 0 ? Color.FromArgb(100, 13, 189, 80) : Color.FromArgb(120, 200, 0, 0);
            };
            subAreas.Add(subArea);
        }

        /// <summary>
        /// Trail markers keep the mapping they were built with in readonly fields, so each one is
        /// recreated from its touch with the current scaling and offsets, keeping its colour and
        /// timestamp.
        /// </summary>
        private void RescaleTrailingItems()
        {

            IEnumerable<TrackingTouchViewModel> oldTouches = trailViewModels.Select(v => v.TouchViewModel);

            double width = virtualWidth < virtualHeight ? scaling * virtualWidth * 0.01 : scaling * virtualHeight * 0.01;
            double height = width;
            // ToList runs the lazy query over trailViewModels now; clearing the collection first
            // would leave it nothing to copy.
            var newResizedTouches = oldTouches.Select((tracking) => (new TrackingTouchViewModel(tracking.Model, width, height, scaling, tracking.Color, tracking.Timestamp, offsetX, offsetY))).ToList();
            trailViewModels.Clear();

            foreach (var track in newResizedTouches)
            {
                trailViewModels.Add(new TrackingTouchTrailViewModel(track));
            }
        }

        /// <summary>
        /// Runs on the UI thread and schedules itself again about every 100 ms until disposed,
        /// trimming the trail to its newest 7000 entries by removing from the front, where the
        /// oldest were added.
        /// </summary>
        private async Task UpdateTrailViewModels()
        {
            if (IsDisposed) return;

            while (trailViewModels.Count > 7000)
            {
                trailViewModels.RemoveAt(0);
            }

            await Task.Delay(100);
            InvokeOnUIThread(() => UpdateTrailViewModels());
        }
    }
}
