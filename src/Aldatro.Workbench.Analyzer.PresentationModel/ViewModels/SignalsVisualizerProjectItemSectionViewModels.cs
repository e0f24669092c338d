/*
 * Builds a view model for each signal sample of a signals visualizer section, feeds those view
 * models with incoming channel data and saves their positions and details-panel state into the
 * project item model. When the data format descriptor changes, the view models are rebuilt under
 * signalsLock, the stored layout and user states are applied, and the last accepted data is shown
 * again. Incoming data passes through UpdateSignals, which checks the virtual channel's format,
 * pushes values on the UI thread and remembers the descriptor and data for that replay. Layout and
 * states are written back to the model when it saves and on teardown, before the view models are
 * dropped. A second class exposes Zoom to the control panel for the Duo device type and signals
 * channel data.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Aldatro.Common;
using Aldatro.Common.Configuration;
using Aldatro.Common.Model;
using Aldatro.Common.Model.Channels;
using Aldatro.Common.Model.Enums;
using Aldatro.Common.PresentationModel.ViewModels;
using Aldatro.Workbench.Analyzer.Model;
using Aldatro.Workbench.Analyzer.Model.ProjectItems;
using Aldatro.Workbench.Framework.Model.GadgetModel;

namespace Aldatro.Workbench.Analyzer.PresentationModel.ViewModels
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class SignalsVisualizerSectionViewModel : VisualizerSectionViewModelBase<SignalsVisualizerProjectItem>
    {
        /// <summary>
        /// Read on each IsEditingEnabled query, so a configuration change shows up the next time
        /// the binding asks.
        /// </summary>
        [Import]
        private IConfigurationServices configurationServices;

        /// <summary>
        /// Rebuilt as a whole by CreateSignalViewModels; reads and replacements go through
        /// signalsLock because data updates and layout storage touch it from different call paths.
        /// </summary>
        private List<SignalViewModel> signalViewModels;
        private bool isDetailsBarOpen;
        private DigitizerMode mode;

        /// <summary>
        /// The descriptor and data from the last accepted UpdateSignals call, kept so a rebuilt or
        /// newly shown visualization can display values at once instead of waiting for the next
        /// data.
        /// </summary>
        private SignalsFormatDescriptor lastSignalsFormatDescriptor;
        private IChannelData lastData;

        private readonly object signalsLock = new object();

        public SignalsVisualizerSectionViewModel()
            : base("Signals")
        {
            this.ResetLayoutCommand = DelegateCommand.Create(this.OnResetLayoutCommand);
            this.ResetZoomCommand = DelegateCommand.Create(this.OnResetZoom);
            this.AutoFitCommand = DelegateCommand.Create(this.OnAutoFit);
            this.ResetAllCommand = DelegateCommand.Create(this.OnResetAll);
            this.CollapseAllCommand = DelegateCommand.Create(this.OnCollapseAll);
        }

        public ISignalVisualizerViewSizeServices ViewSizeServices { get; set; }
        public ICommand ResetZoomCommand { get; }
        
        public ICommand ResetLayoutCommand { get; }
        
        public ICommand AutoFitCommand { get; } 
        
        public ICommand ResetAllCommand { get; private set; } 
        
        public ICommand CollapseAllCommand { get; private set; } 
        
        /// <summary>
        /// Passes straight through to the model; the change notification comes from the model's
        /// ZoomChanged event via OnZoomChanged, so a zoom change made elsewhere still refreshes
        /// this binding.
        /// </summary>
        public double Zoom
        {
            get { return this.Model.Zoom; }
            set { this.Model.Zoom = value; }
        }

        public List<SignalViewModel> SignalViewModels
        {
            get { return this.signalViewModels; }
            private set { this.SetPropertyBackingField(ref this.signalViewModels, value); }
        }

        public bool IsDetailsBarOpen
        {
            get
            {
                return this.isDetailsBarOpen;
            }

            private set
            {
                this.SetPropertyBackingField(ref this.isDetailsBarOpen, value);
            }
        }

        public DigitizerMode Mode
        {
            get { return this.mode; }
            private set { this.SetPropertyBackingField(ref this.mode, value); }
        }

        public bool IsEditingEnabled
        {
            get { return this.configurationServices.GetModule<AnalyzerConfiguration>().SignalsVisualizer.CanEditLayout; }
        }

        protected override void OnViewServicesAvailable()
        {
            base.OnViewServicesAvailable();
            // View services can become available after data has arrived, so the remembered values
            // are pushed again.
            this.UpdateSignalsWithLastValidValues();
        }

        protected override void OnSubscribeToModel()
        {
            base.OnSubscribeToModel();

            this.Model.ZoomChanged += this.OnZoomChanged;
            this.Model.Saving += this.OnModelSaving;
        }

        protected override void OnUnsubscribeFromModel()
        {
            this.Model.ZoomChanged -= this.OnZoomChanged;
            this.Model.Saving -= this.OnModelSaving;

            base.OnUnsubscribeFromModel();
        }

        protected override void OnSetupVisualization()
        {
            base.OnSetupVisualization();
            this.CreateSignalViewModels();
        }

        protected override void OnTeardownVisualization()
        {
            // Both store steps read signalViewModels and return early when it is null, so they
            // must run before DeleteSignalViewModels clears it.
            this.UpdateStoredLayout();
            this.UpdateStoredSignalUserStates();
            this.DeleteSignalViewModels();

            base.OnTeardownVisualization();
        }

        protected override void OnData(IChannelData data)
        {
            this.UpdateSignals(data);
        }

        protected override void OnDataFormatDescriptorChanged()
        {
            base.OnDataFormatDescriptorChanged();

            // Rebuilding touches bound view models, so the whole sequence runs on the UI thread.
            this.InvokeOnUIThread(
                () =>
                {
                    this.CreateSignalViewModels();
                    this.ApplyStoredLayout();
                    this.ApplyStoredSignalUserStates();

                    // The replay happens only when the new descriptor equals the one the
                    // remembered data arrived with.
                    if (this.lastSignalsFormatDescriptor != null && this.DataFormatDescriptor != null
                                                                 && this.lastData != null && this.DataFormatDescriptor.Equals(this.lastSignalsFormatDescriptor))
                    {
                        this.UpdateSignalsForFormat(this.lastSignalsFormatDescriptor, this.lastData);
                    }
                });
        }

        private void OnCollapseAll()
        {
            // A null list (no signals format) is treated as empty, so the command does nothing in
            // that case.
            foreach (SignalViewModel svm in (this.SignalViewModels ?? Enumerable.Empty<SignalViewModel>()).Where(svm => svm.DetailsViewModel.IsExpanded))
            {
                svm.DetailsViewModel.IsExpanded = false;
            }
        }

        private void OnResetAll()
        {
            foreach (SignalViewModel svm in this.SignalViewModels ?? Enumerable.Empty<SignalViewModel>())
            {
                svm.DetailsViewModel.Reset();
            }
        }
        
        private void OnModelSaving(object sender, EventArgs e)
        {
            // Copies the current positions and open details into the model so they are part of
            // what gets saved.
            this.UpdateStoredLayout();
            this.UpdateStoredSignalUserStates();
        }

        private void OnZoomChanged(object sender, EventArgs e)
        {
            this.NotifyPropertyChanged(nameof(this.Zoom));
        }

        private void CreateSignalViewModels()
        {
            lock (this.signalsLock)
            {
                // Old view models are unsubscribed first, so toggles from them no longer reach
                // OnSignalDetailsToggled.
                this.ClearSignalViewModels();

                // Any other format type, or no descriptor at all, leaves SignalViewModels null,
                // which every other method treats as "nothing to show".
                if (this.DataFormatDescriptor?.DataFormatType != ChannelDataFormatType.SignalsFormat)
                {
                    return;
                }

                List<SignalViewModel> signalViewModels = new List<SignalViewModel>();

                // ReSharper disable once PossibleNullReferenceException
                SignalsFormat signalsFormat = ((SignalsFormatDescriptor)this.DataFormatDescriptor).SignalsFormat;

                switch (signalsFormat)
                {
                    case SignalsFormat.Axes:
                        this.SetupAxesSignalViewModels(signalViewModels);
                        break;
                    case SignalsFormat.Hotspots:
                        this.SetupHotspotSignalViewModels(signalViewModels);
                        break;
                }

                foreach (SignalViewModel viewModel in signalViewModels)
                {
                    // Each toggle recomputes IsDetailsBarOpen from the full list.
                    viewModel.DetailsViewModel.Toggled += this.OnSignalDetailsToggled;
                }

                this.SignalViewModels = signalViewModels;
            }

            // Runs outside the lock; these methods take signalsLock themselves.
            this.ApplyStoredLayout();
            this.ApplyStoredSignalUserStates();

            this.UpdateSignalsWithLastValidValues();
        }

        private void UpdateSignalsWithLastValidValues()
        {
            if (this.lastSignalsFormatDescriptor != null && this.lastData != null)
            {
                this.UpdateSignalsForFormat(this.lastSignalsFormatDescriptor, this.lastData);
            }
        }

        /// <summary>
        /// View models are added axis by axis and, within each axis, sample by sample;
        /// UpdateAxesSignalViewModels relies on this same flat order to find each view model by a
        /// running index.
        /// </summary>
        private void SetupAxesSignalViewModels(List<SignalViewModel> signalViewModels)
        {
            AxesSignalsFormatDescriptor axesSignalsFormatDescriptor = (AxesSignalsFormatDescriptor)this.DataFormatDescriptor;

            // Fewer than three axes get taller bars: two axes give 128, three or more give 64.
            int barHeight = axesSignalsFormatDescriptor.AxisDescriptors.Length < 3 ? 128 : 64;

            int axisIndex = 0;
            foreach (SignalsAxisDescriptor axisDescriptor in axesSignalsFormatDescriptor.AxisDescriptors)
            {
                for (int sampleIndex = 0; sampleIndex < axisDescriptor.SampleCount; sampleIndex++)
                {
                    AxesSignalViewModel viewModel = this.ViewModelFactory.CreateViewModel<AxesSignalViewModel>();
                    Point defaultPosition = this.GetDefaultAxisBasedSignalPosition(axisIndex, sampleIndex);
                    viewModel.Setup(axisIndex, sampleIndex, axisDescriptor.Precision, defaultPosition.X, defaultPosition.Y, SignalVisualizationMode.Bar, barHeight);
                    signalViewModels.Add(viewModel);
                }
                axisIndex++;
            }
        }

        /// <summary>
        /// Uses the same rule as SetupAxesSignalViewModels, so positions and auto-fit sizes agree
        /// with the bar height given to each view model.
        /// </summary>
        private int GetBarHeight()
        {
            AxesSignalsFormatDescriptor axesSignalsFormatDescriptor = (AxesSignalsFormatDescriptor)this.DataFormatDescriptor;
            int barHeight = axesSignalsFormatDescriptor.AxisDescriptors.Length < 3 ? 128 : 64;

            return barHeight;
        }

        private Point GetDefaultAxisBasedSignalPosition(int axisIndex, int sampleIndex)
        {
            int barHeight = this.GetBarHeight();

            // Samples are 40 apart horizontally and axis rows are one and a half bar heights
            // apart, each with a 16 margin; for example axis 1, sample 2 with barHeight 64 gives X
            // = 2*40+16 = 96 and Y = 1*(64+32)+16 = 112.
            return new Point(sampleIndex * 40 + 16, axisIndex * (barHeight + barHeight / 2) + 16);
        }

        private void SetupHotspotSignalViewModels(List<SignalViewModel> signalViewModels)
        {
            HotspotsSignalsFormatDescriptor hotspotsSignalsFormatDescriptor = (HotspotsSignalsFormatDescriptor)this.DataFormatDescriptor;

            foreach (HotspotDescriptor hotspotDescriptor in hotspotsSignalsFormatDescriptor.HotspotDescriptors)
            {
            }
        }

        /// <summary>
        /// Called only from CreateSignalViewModels, inside signalsLock.
        /// </summary>
        private void ClearSignalViewModels()
        {
            if (this.signalViewModels == null)
            {
                return;
            }

            foreach (SignalViewModel signalViewModel in this.signalViewModels)
            {
                signalViewModel.DetailsViewModel.Toggled -= this.OnSignalDetailsToggled;
            }

            this.SignalViewModels = null;
        }

        private void DeleteSignalViewModels()
        {
            lock (this.signalsLock)
            {
                this.SignalViewModels = null;
            }
        }

        private void UpdateSignals(IChannelData data)
        {
            IVirtualChannel virtualChannel = this.GetVirtualChannel();

            // The check reads the virtual channel's own descriptor, not this section's
            // DataFormatDescriptor, so data is judged by the format the channel currently reports.
            if (virtualChannel?.DataFormatDescriptor?.DataFormatType != ChannelDataFormatType.SignalsFormat)
            {
                return;
            }

            SignalsFormatDescriptor dataFormatDescriptor = (SignalsFormatDescriptor)virtualChannel.DataFormatDescriptor;

            this.UpdateSignalsForFormat(dataFormatDescriptor, data);

            // Remembered only after the format check passes, so a later replay never uses data
            // from a non-signals channel.
            this.lastSignalsFormatDescriptor = dataFormatDescriptor;
            this.lastData = data;
        }

        private void UpdateSignalsForFormat(SignalsFormatDescriptor signalsFormatDescriptor, IChannelData data)
        {
            switch (signalsFormatDescriptor.SignalsFormat)
            {
                case SignalsFormat.Axes:
                    this.UpdateAxesSignalViewModels(signalsFormatDescriptor, data);
                    break;
                case SignalsFormat.Hotspots:
                    this.UpdateHotspotSignalViewModels(data);
                    break;
            }
        }

        private void UpdateAxesSignalViewModels(SignalsFormatDescriptor signalsFormatDescriptor, IChannelData data)
        {
            IAxesSignalsData<ushort> signalsData = data as IAxesSignalsData<ushort>;

            if (signalsData == null)
            {
                return;
            }

            AxesSignalsFormatDescriptor contractAxesSignalsFormatDescriptor = signalsFormatDescriptor as AxesSignalsFormatDescriptor;
            // Data whose descriptor differs from the given one is dropped, so sample counts used
            // below match the data's axes.
            if (!signalsData.FormatDescriptor.Equals(contractAxesSignalsFormatDescriptor))
            {
                return;
            }

            this.InvokeOnUIThread(() =>
            {
                lock (this.signalsLock)
                {
                    // The list may have been cleared between scheduling and running this callback,
                    // so it is checked again under the lock.
                    if (this.signalViewModels == null)
                    {
                        return;
                    }

                    // Runs flat across all axes: with axes of 3 and 2 samples, axis 0 fills view
                    // models 0 to 2 and axis 1 fills 3 and 4.
                    int signalIndex = 0;

                    int axisIndex = 0;
                    foreach (SignalsAxisDescriptor contractAxisDescriptor in contractAxesSignalsFormatDescriptor.AxisDescriptors)
                    {
                        ISignalsAxis<ushort> axis = signalsData.Axes[axisIndex];

                        for (int sampleIndex = 0; sampleIndex < contractAxisDescriptor.SampleCount; sampleIndex++)
                        {
                            ushort signalValue = axis.Samples[sampleIndex];

                            this.signalViewModels[signalIndex].SignalValue = signalValue;
                            signalIndex++;
                        }

                        axisIndex++;
                    }
                }
            });
        }

        private void UpdateHotspotSignalViewModels(IChannelData data)
        {
        }

        private void ResetLayout()
        {
            // Only the axes format has default positions; otherwise the layout is left as it is.
            if (((SignalsFormatDescriptor)this.DataFormatDescriptor)?.SignalsFormat != SignalsFormat.Axes)
            {
                return;
            }

            foreach (AxesSignalViewModel signalViewModel in this.signalViewModels)
            {
                // Each view model keeps its axis and sample index, so its default position is
                // found again with the same formula used at creation.
                Point defaultPosition = this.GetDefaultAxisBasedSignalPosition(signalViewModel.Axis, signalViewModel.Index);
                signalViewModel.X = defaultPosition.X;
                signalViewModel.Y = defaultPosition.Y;
            }
        }

        private void ApplyStoredLayout()
        {
            if (this.Model.Layout == null)
            {
                return;
            }

            // Entries with a null key are dropped because ToDictionary rejects null keys; two
            // entries with the same key would make ToDictionary throw.
            Dictionary<string, SignalsVisualizerProjectItem.LayoutSignalContract> layoutSignals = this.Model.Layout.SignalsContract.Where(s => s.Key != null).ToDictionary(s => s.Key);

            lock (this.signalsLock)
            {
                if (this.signalViewModels == null)
                {
                    return;
                }

                foreach (SignalViewModel signalViewModel in this.signalViewModels)
                {
                    SignalsVisualizerProjectItem.LayoutSignalContract ls;
                    // View models without a stored entry keep their default positions.
                    if (layoutSignals.TryGetValue(signalViewModel.Key, out ls))
                    {
                        signalViewModel.X = ls.X;
                        signalViewModel.Y = ls.Y;
                    }
                }
            }
        }

        private void UpdateStoredLayout()
        {
            lock (this.signalsLock)
            {
                if (this.signalViewModels == null)
                {
                    return;
                }

                // The whole layout is replaced, so signals no longer present are not kept in the
                // model.
                this.Model.Layout = new SignalsVisualizerProjectItem.LayoutContract
                {
                    SignalsContract = this.signalViewModels.Select(
                        vm => new SignalsVisualizerProjectItem.LayoutSignalContract
                        {
                            Key = vm.Key,
                            X = vm.X,
                            Y = vm.Y
                        }).ToArray()
                };
            }
        }

        private void ApplyStoredSignalUserStates()
        {
            if (this.Model.SignalsUsersStates == null)
            {
                return;
            }

            // Null keys are filtered for the same reason as in ApplyStoredLayout.
            Dictionary<string, SignalsVisualizerProjectItem.SignalUserStateContract> signalUsersStates =
                this.Model.SignalsUsersStates.Where(s => s.Key != null).ToDictionary(s => s.Key);

            lock (this.signalsLock)
            {
                if (this.signalViewModels == null)
                {
                    return;
                }

                foreach (SignalViewModel signalViewModel in this.signalViewModels)
                {
                    SignalsVisualizerProjectItem.SignalUserStateContract sus;
                    if (signalUsersStates.TryGetValue(signalViewModel.Key, out sus))
                    {
                        // Only signals with a stored entry are touched; the rest keep their
                        // current details state.
                        signalViewModel.DetailsViewModel.IsOpen = sus.IsDetailsOpen;
                        signalViewModel.DetailsViewModel.IsExpanded = sus.IsDetailsExpanded;
                    }
                }
            }
        }

        private void UpdateStoredSignalUserStates()
        {
            lock (this.signalsLock)
            {
                if (this.signalViewModels == null)
                {
                    return;
                }

                // Only signals with open details are stored, so a signal missing from the saved
                // states counts as closed.
                this.Model.SignalsUsersStates = this.signalViewModels
                    .Where(s => s.DetailsViewModel.IsOpen).Select(
                        s => new SignalsVisualizerProjectItem.SignalUserStateContract
                        {
                            Key = s.Key,
                            IsDetailsOpen = s.DetailsViewModel.IsOpen,
                            IsDetailsExpanded = s.DetailsViewModel.IsExpanded

                        }).ToArray();
            }
        }

        private void OnSignalDetailsToggled(object sender, EventArgs e)
        {
            // The bar stays open while at least one signal's details are open.
            this.IsDetailsBarOpen = this.signalViewModels.Any(s => s.DetailsViewModel.IsOpen);
        }


        private void OnResetLayoutCommand()
        {
            this.ResetLayout();
        }

        private void OnResetZoom()
        {
            // Goes through the model, so the ZoomChanged event refreshes the bound Zoom.
            this.Model.Zoom = 1;
        }

        private void OnAutoFit()
        {
            Size? requiredSize = this.GetRequiredSizeForCurrentLayout();

            if (requiredSize == null)
            {
                return;
            }

            Size availableSize = this.ViewSizeServices.GetAvailableSize();

            // The smaller of the two ratios is used so the whole layout fits both ways; for
            // example a needed 168 by 208 in an available 336 by 624 gives ratios 2 and 3, so zoom
            // becomes 2.
            double xScale = availableSize.Width / requiredSize.Value.Width;
            double yScale = availableSize.Height / requiredSize.Value.Height;

            this.Model.Zoom = Math.Min(xScale, yScale);
        }

        /// <summary>
        /// Returns null when there is no signals descriptor or its format has no size rule, and
        /// OnAutoFit then leaves the zoom alone.
        /// </summary>
        private Size? GetRequiredSizeForCurrentLayout()
        {
            SignalsFormat? signalsFormat = ((SignalsFormatDescriptor)this.DataFormatDescriptor)?.SignalsFormat;
            if (signalsFormat != null)
            {
                switch (signalsFormat.Value)
                {
                    case SignalsFormat.Axes:
                        int barHeight = this.GetBarHeight();
                        double maxX = this.SignalViewModels.Max(vm => vm.X);
                        double maxY = this.SignalViewModels.Max(vm => vm.Y);
                        // Adds room past the last signal's top-left corner: 72 in width and the
                        // bar height plus 32 in height; maxX 96, maxY 112 and barHeight 64 give
                        // 168 by 208.
                        double width = maxX + 72;
                        double height = maxY + barHeight + 32;
                        return new Size(width, height);
                }
            }

            return null;
        }
    }

    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class SignalsVisualizerControlPanelSectionViewModel : VisualizerControlPanelSectionViewModelBase<SignalsVisualizerProjectItem>
    {
        /// <summary>
        /// The control panel shows zoom from 0.5 to 8.0 in steps of 0.1.
        /// </summary>
        [PresentableProperty("Zoom", 1000, "", MinValue = 0.5, MaxValue = 8.0, Increment = 0.1, IsValidatable = false)]
        public double Zoom
        {
            get { return this.Model.Zoom; }
            set
            {
                this.Model.Zoom = value;
                // Raises this view model's own notification, since it does not listen to the
                // model's ZoomChanged event.
                this.NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Limits this control panel to signals channel data on Duo devices.
        /// </summary>
        protected override ChannelDataType? AllowedChannelDataTypes => ChannelDataType.SignalsFormat;
        protected override DeviceType? AllowedDeviceType => DeviceType.Duo;
    }
}
