/*
 * Provides the shared control-panel section for visualizers. It shows which virtual source device
 * and channel the model is bound to, lets the user pick them through dialogs, switches between a
 * live channel and its recorded counterpart, and puts the device into channel-exclusive mode.
 * Subclasses narrow the choices by overriding AllowedDeviceType and AllowedChannelDataTypes, and
 * null means no filter. Model events for device and channel changes keep IsDeviceRecorder and the
 * descriptor and mode bindings current. OnSubscribeToModel and OnUnsubscribeFromModel must add and
 * remove the same handlers.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Aldatro.Common;
using Aldatro.Common.Model;
using Aldatro.Common.Model.Channels;
using Aldatro.Common.Model.Enums;
using Aldatro.Common.PresentationModel.Assets;
using Aldatro.Workbench.Framework.Model;
using Aldatro.Workbench.Framework.Model.GadgetModel;
using Aldatro.Workbench.Framework.PresentationModel.GadgetModel.ViewModels.Dialogs;


namespace Aldatro.Workbench.Analyzer.PresentationModel.ViewModels
{
    public abstract partial class VisualizerControlPanelSectionViewModelBase<TModel> : AnalyzerSectionViewModelBase<TModel>
        where TModel : class, IVirtualChannelComponentProjectItem, IRenamableModel
    {
        /// <summary>
        /// Passes null for the first two base arguments together with a fixed caption. The four
        /// commands are created here because their setters are private and bindings read them.
        /// </summary>
        protected VisualizerControlPanelSectionViewModelBase() : base(null, null, "Control Panel")
        {
            SetDeviceModeExclusiveCommand = DelegateCommand.Create(OnSetModeExclusive);
            SwitchRecordedLiveDataCommand = DelegateCommand.Create(OnSwitchRecordedLiveData);
            SelectVirtualDeviceCommand = DelegateCommand.Create(OnSelectVirtualDevice);
            SelectVirtualChannelCommand = DelegateCommand.Create(OnSelectVirtualChannel);
        }

        #region Protected Properties

        /// <summary>
        /// Null accepts every channel data type. A value is treated as a flag set and checked with
        /// HasFlag in IsChannelAllowed.
        /// </summary>
        protected virtual ChannelDataType? AllowedChannelDataTypes => null;

        /// <summary>
        /// Null turns off device filtering in the device dialog. Otherwise only devices of this
        /// type or of DeviceType.All can be chosen.
        /// </summary>
        protected virtual DeviceType? AllowedDeviceType => null;

        #endregion

        #region Public Properties

        public string VirtualDeviceDescriptor
        {
            get
            {
                // There are three cases: a device that resolves gives its display name, an id that
                // no longer resolves is shown with that id, and no id at all gives a placeholder.
                IVirtualDevice activeVirtualDevice = Model.VirtualChannelComponent.GetVirtualSourceDevice();
                if (activeVirtualDevice != null)
                {
                    return activeVirtualDevice.GetDisplayName();
                }
                else if (Model.VirtualChannelComponent.VirtualSourceDeviceId != null)
                {
                    return $"Selected device not available ({Model.VirtualChannelComponent.VirtualSourceDeviceId})";
                }
                else
                {
                    return "(No device selected)";
                }
            }
        }

        public string VirtualChannelDescriptor
        {
            get
            {
                // Uses the same three-way fallback as VirtualDeviceDescriptor, applied to the
                // source channel.
                IVirtualChannel activeVirtualChannel = Model.VirtualChannelComponent.GetVirtualSourceChannel();
                if (activeVirtualChannel != null)
                {
                    return activeVirtualChannel.GetDisplayName();
                }
                else if (Model.VirtualChannelComponent.VirtualSourceChannelId != null)
                {
                    return $"Selected channel not available ({Model.VirtualChannelComponent.VirtualSourceChannelId})";
                }
                else
                {
                    return "(No channel selected)";
                }
            }
        }

        /// <summary>
        /// Read from the model on every get. OnChannelPropertiesChanged raises its change
        /// notification.
        /// </summary>
        public bool IsChannelInCorrectMode => Model.IsChannelInCorrectMode;
        public ICommand SetDeviceModeExclusiveCommand { get; private set; }
        public string SwitchRecordedLiveDataText
        {
            // The text offers the opposite of the current source: while a recorded channel is
            // selected it offers live data, and the other way round.
            get { return IsDeviceRecorder ? "Switch to live data" : "Switch to recorded data"; }
        }

        /// <summary>
        /// Stored rather than computed, so it changes only through SetIsDeviceRecorded, which also
        /// notifies the text that depends on it.
        /// </summary>
        public bool IsDeviceRecorder { get; private set; }

        public ICommand SwitchRecordedLiveDataCommand { get; private set; }
        public ICommand SelectVirtualDeviceCommand { get; private set; }
        public ICommand SelectVirtualChannelCommand { get; private set; }

        public Uri WarningIconUri => StandardIcons.WarningUri;

        #endregion

        #region Protected functions

        /// <summary>
        /// Hooks device, channel, activation and gadget events, then computes IsDeviceRecorder once
        /// so the panel is correct before any event fires.
        /// </summary>
        protected override void OnSubscribeToModel()
        {
            base.OnSubscribeToModel();

            Model.VirtualChannelComponent.VirtualSourceDeviceChanged += OnDeviceChanged;
            // The Changing handler drops gadget event subscriptions for the old device, and the
            // Changed handler takes them for the new one.
            Model.VirtualChannelComponent.VirtualSourceDeviceChanging += OnDeviceChanging;

            Model.VirtualChannelComponent.IsVirtualSourceChannelActiveChanged += OnChannelPropertiesChanged;
            Model.VirtualChannelComponent.VirtualSourceChannelChanged += OnChannelPropertiesChanged;

            DocumentViewModel.Activated += OnActivated;

            SubscribeToZForceGadgetEvents();

            SetIsDeviceRecorded();
        }

        /// <summary>
        /// Removes the handlers added in OnSubscribeToModel and calls base last, the reverse of the
        /// subscribe order.
        /// </summary>
        protected override void OnUnsubscribeFromModel()
        {
            Model.VirtualChannelComponent.VirtualSourceDeviceChanged -= OnDeviceChanged;
            Model.VirtualChannelComponent.VirtualSourceDeviceChanging -= OnDeviceChanging;

            Model.VirtualChannelComponent.IsVirtualSourceChannelActiveChanged -= OnChannelPropertiesChanged;
            Model.VirtualChannelComponent.VirtualSourceChannelChanged -= OnChannelPropertiesChanged;

            DocumentViewModel.Activated -= OnActivated;
            UnsubscribeToZForceGadgetEvents();

            base.OnUnsubscribeFromModel();
        }

        #endregion

        #region Private Functions

        /// <summary>
        /// Recomputes the recorded flag and subscribes gadget events for the newly selected device.
        /// OnDeviceChanging has already dropped the old device's subscription.
        /// </summary>
        private void OnDeviceChanged(object sender, EventArgs e)
        {
            SetIsDeviceRecorded();
            SubscribeToZForceGadgetEvents();
        }

        private void OnDeviceChanging(object sender, EventArgs e)
        {
            UnsubscribeToZForceGadgetEvents();
        }

        private void OnZForceGadgetConnected(object sender, EventArgs e)
        {
            // Only the active document re-applies exclusive mode when a gadget connects, so
            // inactive documents leave the device mode alone.
            if (DocumentViewModel.IsActive)
            {
                OnSetModeExclusive();
            }
        }

        private void SetIsDeviceRecorded()
        {
            // A recorded source is detected by the runtime type of the channel. When no channel is
            // selected the test yields false. The text is notified too because it depends on the
            // flag.
            IsDeviceRecorder = Model.VirtualChannelComponent.GetVirtualSourceChannel() is IRecordedVirtualChannel;
            NotifyPropertyChanged(nameof(IsDeviceRecorder));
            NotifyPropertyChanged(nameof(SwitchRecordedLiveDataText));
        }

        /// <summary>
        /// Switches between a live channel and its recorded counterpart on the same gadget. The
        /// match uses the SourceDevice and SourceChannel links that a recorded channel keeps.
        /// </summary>
        private void OnSwitchRecordedLiveData()
        {
            if (IsDeviceRecorder)
            {
                IRecordedVirtualDevice recordedVirtualDevice = Model.VirtualChannelComponent.GetVirtualSourceDevice() as IRecordedVirtualDevice;
                IRecordedVirtualChannel recordedVirtualChannel = Model.VirtualChannelComponent.GetVirtualSourceChannel() as IRecordedVirtualChannel;
                // Both the device and the channel must be recorded types. If either cast yields
                // null, the selection is left unchanged.
                if (recordedVirtualDevice == null || recordedVirtualChannel == null)
                {
                    return;
                }

                // Searches the gadget's devices for the recorded channel's source device, then
                // searches that device's outputs for its source channel, and selects that pair.
                foreach (IVirtualDevice device in recordedVirtualDevice.Gadget.Devices)
                {
                    if (device == recordedVirtualChannel.SourceDevice)
                    {
                        foreach (IVirtualChannel virtualChannel in device.Outputs)
                        {
                            if (virtualChannel == recordedVirtualChannel.SourceChannel)
                            {
                                Model.VirtualChannelComponent.SelectVirtualSourceDevice(device.Id);
                                Model.VirtualChannelComponent.SelectVirtualSourceChannel(virtualChannel.Id);
                                NotifyPropertyChanged(nameof(VirtualDeviceDescriptor));
                                NotifyPropertyChanged(nameof(VirtualChannelDescriptor));
                            }
                        }
                    }
                }
            }
            else
            {
                IVirtualDevice liveVirtualDevice = Model.VirtualChannelComponent.GetVirtualSourceDevice();
                IVirtualChannel liveVirtualChannel = Model.VirtualChannelComponent.GetVirtualSourceChannel();
                if (liveVirtualDevice == null)
                {
                    return;
                }

                // Takes the first recorded device on the gadget. If there is none, the selection
                // is left unchanged.
                var recordedVirtualDevice = (IRecordedVirtualDevice)liveVirtualDevice.Gadget.Devices.FirstOrDefault(d => d is IRecordedVirtualDevice);
                if (recordedVirtualDevice == null)
                {
                    return;
                }

                foreach (IRecordedVirtualChannel recordedVirtualChannel in recordedVirtualDevice.Channels)
                {
                    // A recorded channel matches only when its source device and its source
                    // channel are both the current live ones. The first match is selected and the
                    // method returns.
                    if (liveVirtualDevice == recordedVirtualChannel.SourceDevice && liveVirtualChannel == recordedVirtualChannel.SourceChannel)
                    {
                        Model.VirtualChannelComponent.SelectVirtualSourceDevice(recordedVirtualDevice.Id);
                        Model.VirtualChannelComponent.SelectVirtualSourceChannel(recordedVirtualChannel.Id);
                        NotifyPropertyChanged(nameof(VirtualDeviceDescriptor));
                        NotifyPropertyChanged(nameof(VirtualChannelDescriptor));
                        return;
                    }
                }
            }
        }

        private void OnActivated(object sender, EventArgs e)
        {
            // Every activation of the document re-applies channel-exclusive device mode.
            Model.SetDeviceModeToChannelModeExclusive();
        }

        private void OnChannelPropertiesChanged(object sender, EventArgs eventArgs)
        {
            SetIsDeviceRecorded();
            NotifyPropertyChanged(nameof(IsChannelInCorrectMode));
        }

        private void OnSetModeExclusive()
        {
            // This is the target of SetDeviceModeExclusiveCommand and of the gadget-connected
            // handler.
            Model.SetDeviceModeToChannelModeExclusive();
        }

        /// <summary>
        /// Declared async void because it is a command callback. The dialog is awaited, and the
        /// dialog view model is disposed when the using block ends, cancel included.
        /// </summary>
        private async void OnSelectVirtualDevice()
        {
            using (SelectVirtualDeviceDialogViewModel dialogViewModel = ViewModelFactory.CreateViewModel<SelectVirtualDeviceDialogViewModel>())
            {
                if (AllowedDeviceType != null)
                {
                    // When a filter applies, devices without a Type are never selectable. Example:
                    // with AllowedDeviceType set to some type T, a device of type T or of
                    // DeviceType.All passes and a device of any other type fails.
                    dialogViewModel.SelectableDeviceFilter = device => device.Type != null && (device.Type.Value == AllowedDeviceType.Value || device.Type.Value == DeviceType.All);
                }
                // Preselects the current device so the dialog opens on it.
                dialogViewModel.SelectedVirtualDevice = Model.VirtualChannelComponent.GetVirtualSourceDevice();
                bool ok = await DialogServices.ShowDialog(dialogViewModel, null, true);
                if (!ok)
                {
                    return;
                }
                // A null selection passes a null id to the model.
                Model.VirtualChannelComponent.SelectVirtualSourceDevice(dialogViewModel.SelectedVirtualDevice?.Id);
                NotifyPropertyChanged(nameof(VirtualDeviceDescriptor));
            }

            // Reached only after a confirmed dialog. The channel is reset to the new device's
            // first output that passes IsChannelAllowed, or to null when none passes, so the
            // previous channel is never kept.
            IVirtualDevice virtualDevice = Model.VirtualChannelComponent.GetVirtualSourceDevice();
            if (virtualDevice == null)
            {
                return;
            }

            IVirtualChannel virtualChannel = virtualDevice.Outputs.Where(IsChannelAllowed).FirstOrDefault();
            Model.VirtualChannelComponent.SelectVirtualSourceChannel(virtualChannel?.Id);
            NotifyPropertyChanged(nameof(VirtualChannelDescriptor));
        }

        /// <summary>
        /// Follows the same dialog pattern as OnSelectVirtualDevice, scoped to the current device
        /// id and the allowed data types. Cancelling leaves the channel unchanged.
        /// </summary>
        private async void OnSelectVirtualChannel()
        {
            using (SelectVirtualChannelDialogViewModel dialogViewModel = ViewModelFactory.CreateViewModel<SelectVirtualChannelDialogViewModel>())
            {
                dialogViewModel.VirtualDeviceId = Model.VirtualChannelComponent.VirtualSourceDeviceId;
                dialogViewModel.AllowedChannelTypes = AllowedChannelDataTypes;
                dialogViewModel.SelectedVirtualChannel = Model.VirtualChannelComponent.GetVirtualSourceChannel();
                bool ok = await DialogServices.ShowDialog(dialogViewModel, null, true);
                if (!ok)
                {
                    return;
                }
                Model.VirtualChannelComponent.SelectVirtualSourceChannel(dialogViewModel.SelectedVirtualChannel?.Id);
                NotifyPropertyChanged(nameof(VirtualChannelDescriptor));
            }
        }

        /// <summary>
        /// Example: with no allowed types every channel passes. With a set of allowed types, a
        /// channel whose DataType is null fails, and any other channel passes only when every bit
        /// of its type is in the allowed set, as HasFlag requires.
        /// </summary>
        private bool IsChannelAllowed(IVirtualChannel virtualChannel)
        {
            if (!AllowedChannelDataTypes.HasValue)
            {
                return true;
            }
            if (virtualChannel.DataType == null)
            {
                return false;
            }
            if (!AllowedChannelDataTypes.Value.HasFlag(virtualChannel.DataType.Value))
            {
                return false;
            }
            return true;
        }

        #endregion
    }
}
