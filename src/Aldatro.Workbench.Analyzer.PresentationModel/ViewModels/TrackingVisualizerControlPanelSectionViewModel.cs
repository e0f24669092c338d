/*
 * Backs a control-panel section with editable tracking settings and with the choice of a virtual
 * source device and its tracking and gesture channels. Each settings property writes straight to
 * the model and raises its own change notification. The section also exposes commands that open
 * selection dialogs, switch between a recorded device and its live source, and force the device
 * into channel mode. Model, channel-component and document events are hooked in OnSubscribeToModel
 * and removed in OnUnsubscribeFromModel. The gadget-connected handler is moved from the old device
 * to the new one around every device change.
 */
using Aldatro.Common;
using Aldatro.Common.Configuration;
using Aldatro.Common.Model;
using Aldatro.Common.Model.Enums;
using Aldatro.Common.PresentationModel;
using Aldatro.Common.PresentationModel.Assets;
using Aldatro.Common.PresentationModel.ViewModels;
using Aldatro.Workbench.Analyzer.Model;
using Aldatro.Workbench.Analyzer.Model.ProjectItems;
using Aldatro.Workbench.Framework.Model.Components;
using Aldatro.Workbench.Framework.Model.GadgetModel;
using Aldatro.Workbench.Framework.PresentationModel.GadgetModel.ViewModels.Dialogs;
using System;
using System.Collections;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Input;

namespace Aldatro.Workbench.Analyzer.PresentationModel.ViewModels
{
  /// <summary>
  /// NonShared creation makes MEF build a separate instance for every import, so each section keeps
  /// its own command objects and event subscriptions.
  /// </summary>
  [Export]
  [PartCreationPolicy(CreationPolicy.NonShared)]
  public class TrackingVisualizerControlPanelSectionViewModel : AnalyzerSectionViewModelBase<TrackingVisualizerProjectItem>
  {
#region Imports

    /// <summary>
    /// MEF fills this import after construction, so it can only be read from OnCompositionCompleted
    /// onward and not in the constructor.
    /// </summary>
    [Import]
    private IConfigurationServices configurationServices;

#endregion

#region Private variables

    /// <summary>
    /// Reads the model flag each time it is queried, so the Trailing Expiration Time field is shown
    /// only while trailing expiration is switched on.
    /// </summary>
    private class TrailingExpirationTimeVisibilityEnabler : PresentablePropertyVisibilityEnabler<TrackingVisualizerControlPanelSectionViewModel>
    {
      public override bool IsVisible
      {
        get
        {
          return ViewModel.Model.IsTrailingExpirationEnabled;
        }
      }
    }

    /// <summary>
    /// Hides the visual-feedback checkbox unless the model reports support;
    /// OnIsVisualFeedbackSupportedChanged raises change notifications for every property when that
    /// flag changes.
    /// </summary>
    private class VisualFeedbackVisibilityEnabler : PresentablePropertyVisibilityEnabler<TrackingVisualizerControlPanelSectionViewModel>
    {
      public override bool IsVisible
      {
        get
        {
          return ViewModel.Model.IsVisualFeedbackSupported;
        }
      }
    }

    /// <summary>
    /// Drives all four active-area properties below, which are shown only while the model reports
    /// that no device resolution is available.
    /// </summary>
    private class ActiveAreaVisibilityEnabler : PresentablePropertyVisibilityEnabler<TrackingVisualizerControlPanelSectionViewModel>
    {
      public override bool IsVisible
      {
        get
        {
          return !ViewModel.Model.IsDeviceResolutionAvailable;
        }
      }
    }

#endregion

#region Construction

    /// <summary>
    /// The base receives null, null and the section title. Each command wraps a private handler
    /// further down, and no can-execute condition is supplied here.
    /// </summary>
    protected TrackingVisualizerControlPanelSectionViewModel()
      : base(null, null, "Control Panel")
    {
      SetDeviceModeExclusiveCommand = DelegateCommand.Create(OnSetModeExclusive);
      SwitchRecordedLiveDataCommand = DelegateCommand.Create(OnSwitchRecordedLiveData);
      SelectVirtualDeviceCommand = DelegateCommand.Create(OnSelectVirtualDevice);
      SelectVirtualTrackingChannelCommand = DelegateCommand.Create(OnSelectVirtualTrackingChannel);
      SelectVirtualGestureChannelCommand = DelegateCommand.Create(OnSelectVirtualGestureChannel);
    }
#endregion

#region Public properties

    /// <summary>
    /// Starts as true and keeps that value until OnCompositionCompleted overwrites it from the
    /// analyzer configuration.
    /// </summary>
    public bool CanSelectDeviceAndChannel { get; private set; } = true;
    /// <summary>
    /// The getter casts the model value to int. The group key "activeAreaWidth" is the one
    /// ActiveAreaWidthFields looks up, which is how the view finds this field.
    /// </summary>
    [PresentableProperty("Active Area Width", 1000, "activeAreaWidth", MinValue = 0, Increment = 1, IsValidatable = false, VisibilityEnabler = typeof(ActiveAreaVisibilityEnabler))]
    public int ActiveAreaWidth
    {
      get { return (int)Model.ActiveAreaWidth; }
      set
      {
        Model.ActiveAreaWidth = value;
        NotifyPropertyChanged("ActiveAreaWidth");
      }
    }

    /// <summary>
    /// Same pattern as the width: cast to int on read, and grouped under "activeAreaHeight" for
    /// ActiveAreaHeightFields.
    /// </summary>
    [PresentableProperty("Active Area Height", 1001, "activeAreaHeight", MinValue = 0, Increment = 1, IsValidatable = false, VisibilityEnabler = typeof(ActiveAreaVisibilityEnabler))]
    public int ActiveAreaHeight
    {
      get { return (int)Model.ActiveAreaHeight; }
      set
      {
        Model.ActiveAreaHeight = value;
        NotifyPropertyChanged("ActiveAreaHeight");
      }
    }

    /// <summary>
    /// Both autosize properties pass the same number, 1002, but use different group keys, so each
    /// one appears only in its own Fields list.
    /// </summary>
    [PresentableProperty("Autosize width from touch", 1002, "autosizeWidth", IsValidatable = false, VisibilityEnabler = typeof(ActiveAreaVisibilityEnabler))]
    public bool AutoSizeWidth
    {
      get { return Model.ResizeActiveAreaWidthOnData; }
      set
      {
        Model.ResizeActiveAreaWidthOnData = value;
        NotifyPropertyChanged("AutoSizeWidth");
      }
    }

    [PresentableProperty("Autosize height from touch", 1002, "autosizeHeight", IsValidatable = false, VisibilityEnabler = typeof(ActiveAreaVisibilityEnabler))]
    public bool AutoSizeHeight
    {
      get { return Model.ResizeActiveAreaHeightOnData; }
      set
      {
        Model.ResizeActiveAreaHeightOnData = value;
        NotifyPropertyChanged("AutoSizeHeight");
      }
    }

    /// <summary>
    /// The empty group key means none of the *Fields lists below returns this property.
    /// </summary>
    [PresentableProperty("Is Touch Sizing Enabled", 1003, "", IsValidatable = false)]
    public bool IsTouchSizingEnabled
    {
      get { return Model.IsTouchSizingEnabled; }
      set
      {
        Model.IsTouchSizingEnabled = value;
        NotifyPropertyChanged("IsTouchSizingEnabled");
      }
    }

    [PresentableProperty("Is Trailing Expiration Enabled", 1003, "", IsValidatable = false)]
    public bool IsTrailingExpirationEnabled
    {
      get { return Model.IsTrailingExpirationEnabled; }
      set
      {
        Model.IsTrailingExpirationEnabled = value;
        NotifyPropertyChanged("IsTrailingExpirationEnabled");
      }
    }

    /// <summary>
    /// Steps in increments of 100 ms with a minimum of 0. It is visible only while
    /// IsTrailingExpirationEnabled is true, as TrailingExpirationTimeVisibilityEnabler decides.
    /// </summary>
    [PresentableProperty("Trailing Expiration Time", 1004, "", MinValue = 0, Increment = 100, Unit = "ms", IsValidatable = false, VisibilityEnabler = typeof(TrailingExpirationTimeVisibilityEnabler))]
    public int TrailingExpirationTime
    {
      get { return Model.TrailingExpirationTime; }
      set
      {
        Model.TrailingExpirationTime = value;
        NotifyPropertyChanged("TrailingExpirationTime");
      }
    }

    [PresentableProperty("Is Visual Feedback Enabled", 1005, "", IsValidatable = false, VisibilityEnabler = typeof(VisualFeedbackVisibilityEnabler))]
    public bool IsVisualFeedbackEnabled
    {
      get { return Model.IsVisualFeedbackEnabled; }
      set
      {
        Model.IsVisualFeedbackEnabled = value;
        NotifyPropertyChanged("IsVisualFeedbackEnabled");
      }
    }

    /// <summary>
    /// Each *Fields property returns the presentable-property view models tagged with one group
    /// key, so the view can place those fields apart from the rest.
    /// </summary>
    public IEnumerable ActiveAreaWidthFields
    {
      get { return GetPresentablePropertyViewModels("activeAreaWidth"); }
    }

    public IEnumerable ActiveAreaHeightFields
    {
      get { return GetPresentablePropertyViewModels("activeAreaHeight"); }
    }

    public IEnumerable AutoSizeWidthFields
    {
      get { return GetPresentablePropertyViewModels("autosizeWidth"); }
    }

    public IEnumerable AutoSizeHeightFields
    {
      get { return GetPresentablePropertyViewModels("autosizeHeight"); }
    }

    public bool IsChannelInCorrectMode
    {
      get { return Model.IsChannelInCorrectMode; }
    }

    /// <summary>
    /// The text names the source the command switches to, which is the opposite of the current one.
    /// It is refreshed by SetIsDeviceRecorded.
    /// </summary>
    public string SwitchRecordedLiveDataText
    {
      get { return IsDeviceRecorder ? "Switch to live data" : "Switch to recorded data"; }
    }

    /// <summary>
    /// Written only by SetIsDeviceRecorded, which also raises the notifications, because the
    /// private auto setter raises none.
    /// </summary>
    public bool IsDeviceRecorder { get; private set; }
    public Uri WarningIconUri
    {
      get { return StandardIcons.WarningUri; }
    }

    public ICommand SetDeviceModeExclusiveCommand { get; private set; }
    public ICommand SwitchRecordedLiveDataCommand { get; private set; }
    public ICommand SelectVirtualDeviceCommand { get; private set; }
    public ICommand SelectVirtualTrackingChannelCommand { get; private set; }
    public ICommand SelectVirtualGestureChannelCommand { get; private set; }

    public DeviceType? AllowedDeviceType
    {
      get { return null; }
    }

    /// <summary>
    /// Covers three cases. A resolvable device returns its display name. An id with no resolvable
    /// device returns a message that includes the id. No id at all returns the placeholder.
    /// </summary>
    public string VirtualDeviceDescriptor
    {
      get
      {
        var device = Model.VirtualChannelsComponent.GetVirtualSourceDevice();
        if (device != null)
        {
          return device.GetDisplayName();
        }

        if (Model.VirtualChannelsComponent.VirtualSourceDeviceId != null)
        {
          return $"Selected device not available ({Model.VirtualChannelsComponent.VirtualSourceDeviceId})";
        }

        return "(No device selected)";
      }
    }

    /// <summary>
    /// Takes the first subscribed channel whose source channel carries tracking data. Reading the
    /// value also copies that source channel's id into Model.VirtualSourceTrackingChannelId, so
    /// every re-read after a notification brings the model id in line with the subscription.
    /// </summary>
    public string VirtualTrackingChannelDescriptor
    {
      get
      {
        var channel = Model.VirtualChannelsComponent.SubscribedVirtualChannels.FirstOrDefault(c => c.GetVirtualSourceChannel().DataType == ChannelDataType.Tracking);
        if (channel != null)
        {
          Model.VirtualSourceTrackingChannelId = channel?.GetVirtualSourceChannel().Id;
          return channel.GetVirtualSourceChannel().GetDisplayName();
        }

        return $"(No channel selected)";
      }
    }

    /// <summary>
    /// Mirrors the tracking descriptor for gesture data and updates
    /// Model.VirtualSourceGestureChannelId as a side effect of being read.
    /// </summary>
    public string VirtualGestureChannelDescriptor
    {
      get
      {
        var channel = Model.VirtualChannelsComponent.SubscribedVirtualChannels.FirstOrDefault(c => c.GetVirtualSourceChannel().DataType == ChannelDataType.Gesture);
        if (channel != null)
        {
          Model.VirtualSourceGestureChannelId = channel?.GetVirtualSourceChannel().Id;
          return channel.GetVirtualSourceChannel().GetDisplayName();
        }

        return $"(No channel selected)";
      }
    }
#endregion

    protected override void OnCompositionCompleted()
    {
      base.OnCompositionCompleted();
      // Imports are satisfied by this point, so the configured value can replace the default of
      // true. The explicit notification is needed because the auto setter raises none.
      this.CanSelectDeviceAndChannel = this.configurationServices.GetModule<AnalyzerConfiguration>().TrackingVisualizer.CanSelectDeviceAndChannel;
      this.NotifyPropertyChanged("CanSelectDeviceAndChannel");
    }

    #region Event handling

    /// <summary>
    /// Model and channel-component events come first, then document activation and the gadget
    /// handler for the current device. SetIsDeviceRecorded then sets IsDeviceRecorder and the
    /// switch text for the device already selected.
    /// </summary>
    protected override void OnSubscribeToModel()
    {
      base.OnSubscribeToModel();
      Model.VirtualChannelsComponent.VirtualSourceDeviceChanged += OnDeviceChanged;
      Model.VirtualChannelsComponent.VirtualSourceDeviceChanging += OnDeviceChanging;
      Model.VirtualChannelsComponent.IsVirtualSourceChannelActiveChanged += OnChannelPropertiesChanged;
      Model.VirtualChannelsComponent.VirtualSourceChannelChanged += OnChannelPropertiesChanged;
      Model.IsVisualFeedbackSupportedChanged += OnIsVisualFeedbackSupportedChanged;
      Model.IsDeviceResolutionAvailableChanged += OnIsDeviceResolutionAvailableChanged;

      DocumentViewModel.Activated += OnActivated;
      SubscribeToZForceGadgetEvents();
      SetIsDeviceRecorded();
    }

    /// <summary>
    /// Removes the same handlers that OnSubscribeToModel added and calls the base last, the reverse
    /// of the subscribe order.
    /// </summary>
    protected override void OnUnsubscribeFromModel()
    {
      Model.VirtualChannelsComponent.VirtualSourceDeviceChanged -= OnDeviceChanged;
      Model.VirtualChannelsComponent.VirtualSourceDeviceChanging -= OnDeviceChanging;
      Model.VirtualChannelsComponent.IsVirtualSourceChannelActiveChanged -= OnChannelPropertiesChanged;
      Model.VirtualChannelsComponent.VirtualSourceChannelChanged -= OnChannelPropertiesChanged;
      Model.IsDeviceResolutionAvailableChanged -= OnIsDeviceResolutionAvailableChanged;
      Model.IsVisualFeedbackSupportedChanged -= OnIsVisualFeedbackSupportedChanged;

      DocumentViewModel.Activated -= OnActivated;
      UnsubscribeToZForceGadgetEvents();
      base.OnUnsubscribeFromModel();
    }

    /// <summary>
    /// Runs before the device changes, so GetVirtualSourceDevice still returns the old device and
    /// its gadget handler can be removed. OnDeviceChanged then attaches the handler to the new
    /// device.
    /// </summary>
    private void OnDeviceChanging(object sender, EventArgs e)
    {
      UnsubscribeToZForceGadgetEvents();
    }

    private void SubscribeToZForceGadgetEvents()
    {
      // When the current device yields no gadget, nothing is attached and no connect notifications
      // arrive.
      var gadget = GetZForceGadget(Model.VirtualChannelsComponent.GetVirtualSourceDevice());
      if (gadget != null)
        gadget.ZForceGadgetConnected += OnZForceGadgetConnected;
    }

    private void UnsubscribeToZForceGadgetEvents()
    {
      var gadget = GetZForceGadget(Model.VirtualChannelsComponent.GetVirtualSourceDevice());
      if (gadget != null)
        gadget.ZForceGadgetConnected -= OnZForceGadgetConnected;
    }

    /// <summary>
    /// A connection counts only while the document is active. It reuses the activation path so a
    /// freshly connected gadget is also put into exclusive channel mode.
    /// </summary>
    private void OnZForceGadgetConnected(object sender, EventArgs e)
    {
      if (DocumentViewModel.IsActive)
      {
        OnActivated(this, e);
      }
    }
    /// <summary>
    /// Being async void, the event raise returns before the mode change completes.
    /// </summary>
    private async void OnActivated(object sender, EventArgs e)
    {
      await Model.SetDeviceModeToChannelModeExclusiveAsync();
    }

    private void OnDeviceChanged(object sender, EventArgs e)
    {
      SetIsDeviceRecorded();
      SubscribeToZForceGadgetEvents();
    }

    private void SetIsDeviceRecorded()
    {
      // A type test on the current source device. A null device gives false, so IsDeviceRecorder
      // is false when nothing is selected.
      IsDeviceRecorder = Model.VirtualChannelsComponent.GetVirtualSourceDevice() is Framework.Model.GadgetModel.IRecordedVirtualDevice;
      NotifyPropertyChanged("IsDeviceRecorder");
      NotifyPropertyChanged("SwitchRecordedLiveDataText");
    }


    /// <summary>
    /// Switches between a recorded device and its live source. When the current device is recorded,
    /// every source channel must implement IRecordedVirtualChannel, otherwise Cast throws when the
    /// array is built.
    /// </summary>
    private void OnSwitchRecordedLiveData()
    {
      if (this.IsDeviceRecorder)
      {
        var virtualSourceDevice = Model.VirtualChannelsComponent.GetVirtualSourceDevice() as IRecordedVirtualDevice;
        var virtualSourceChannels = Model.VirtualChannelsComponent.GetVirtualSourceChannels().Cast<IRecordedVirtualChannel>().ToArray();

        // switch to live data
        if (virtualSourceDevice == null)
        {
          return;
        }

        foreach (var virtualSourceChannel in virtualSourceChannels)
        {
          // A recorded channel without a source device is skipped; the null-conditional also
          // tolerates null entries passed through by Cast.
          if (virtualSourceChannel?.SourceDevice != null)
          {
            var liveSourcedevice = virtualSourceChannel.SourceDevice;

            // The live device is selected once per matching recorded channel. Example: a recorded
            // device has tracking and gesture channels, both sourced from live device D. D is
            // selected twice, its tracking output is subscribed and the tracking descriptor
            // notified, then the same happens for gesture.
            Model.VirtualChannelsComponent.SelectVirtualSourceDevice(liveSourcedevice.Id);
            NotifyPropertyChanged("VirtualDeviceDescriptor");
            foreach (var virtualChannel in liveSourcedevice.Outputs)
            {
              // Only the output that equals the recorded channel's own source channel is
              // subscribed, so the live side receives the same streams the recording used.
              if (virtualChannel == virtualSourceChannel.SourceChannel)
              {
                Model.VirtualChannelsComponent.SubscribeToVirtualChannel(virtualChannel.Id);
                if (virtualChannel.DataType == ChannelDataType.Tracking)
                {
                  NotifyPropertyChanged("VirtualTrackingChannelDescriptor");
                }
                if (virtualChannel.DataType == ChannelDataType.Gesture)
                {
                  NotifyPropertyChanged("VirtualGestureChannelDescriptor");
                }
              }
            }
          }
        }
      }
      else
      {
        // switch to recorded data
        var virtualSourceDevice = Model.VirtualChannelsComponent.GetVirtualSourceDevice();
        // Copied to an array before the device is switched, so the matching below compares against
        // the channels that were in use on the live device.
        var virtualSourceChannels = Model.VirtualChannelsComponent.GetVirtualSourceChannels().ToArray();

        // The recorded device is looked up among the devices of the current device's gadget,
        // taking the first one that implements IRecordedVirtualDevice. With no current device or
        // no recorded sibling, the switch does nothing.
        var recordedSourceDevice = virtualSourceDevice?.Gadget.Devices.FirstOrDefault(d => d is IRecordedVirtualDevice) as IRecordedVirtualDevice;
        if (recordedSourceDevice == null)
        {
          return;
        }

        Model.VirtualChannelsComponent.SelectVirtualSourceDevice(recordedSourceDevice.Id);
        NotifyPropertyChanged("VirtualDeviceDescriptor");
        foreach (var recordedChannel in recordedSourceDevice.Channels)
        {
          foreach (var sourceChannel in virtualSourceChannels)
          {
            // A recorded channel is subscribed only when it records the current live device and
            // one of its captured channels. Recorded channels of other sources are ignored.
            if (virtualSourceDevice == recordedChannel.SourceDevice && sourceChannel == recordedChannel.SourceChannel)
            {
              Model.VirtualChannelsComponent.SubscribeToVirtualChannel(recordedChannel.Id);
              if (sourceChannel.DataType == ChannelDataType.Tracking)
              {
                NotifyPropertyChanged("VirtualTrackingChannelDescriptor");
              }
              if (sourceChannel.DataType == ChannelDataType.Gesture)
              {
                NotifyPropertyChanged("VirtualGestureChannelDescriptor");
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Raises change notifications for every property, since the VisualFeedback visibility enabler
    /// reads this flag.
    /// </summary>
    private void OnIsVisualFeedbackSupportedChanged(object sender, EventArgs args)
    {
      NotifyAllPropertiesChanged();
    }

    /// <summary>
    /// Raises change notifications for every property, since the four active-area fields depend on
    /// this flag through ActiveAreaVisibilityEnabler.
    /// </summary>
    private void OnIsDeviceResolutionAvailableChanged(object sender, EventArgs e)
    {
      NotifyAllPropertiesChanged();
    }

    /// <summary>
    /// A channel change can replace the source device kind and the channel mode, so both derived
    /// values are re-read.
    /// </summary>
    private void OnChannelPropertiesChanged(object sender, EventArgs eventArgs)
    {
      SetIsDeviceRecorded();
      NotifyPropertyChanged("IsChannelInCorrectMode");
    }

#endregion

    /// <summary>
    /// IsChannelInCorrectMode is notified only after the awaited mode change, so the view reads the
    /// updated state.
    /// </summary>
    private async void OnSetModeExclusive()
    {
      await Model.SetDeviceModeToChannelModeExclusiveAsync();
      NotifyPropertyChanged("IsChannelInCorrectMode");
    }

    private async void OnSelectVirtualDevice()
    {
      // The dialog view model is disposed when the using block ends, after any confirmed selection
      // has been copied to the model.
      using (var dialogViewModel = ViewModelFactory.CreateViewModel<SelectVirtualDeviceDialogViewModel>())
      {
        if (AllowedDeviceType != null)
        {
          dialogViewModel.SelectableDeviceFilter = (device) => device.Type != null && (device.Type.Value == AllowedDeviceType.Value || device.Type.Value == DeviceType.Unknown);
        }

        dialogViewModel.SelectedVirtualDevice = Model.VirtualChannelsComponent.GetVirtualSourceDevice();
        // On cancel, the method returns without changing the device or the channels.
        if (!await DialogServices.ShowDialog(dialogViewModel))
        {
          return;
        }

        // Clearing the selection in the dialog passes a null id to SelectVirtualSourceDevice.
        Model.VirtualChannelsComponent.SelectVirtualSourceDevice(dialogViewModel.SelectedVirtualDevice?.Id);
        NotifyPropertyChanged("VirtualDeviceDescriptor");
      }

      var device = Model.VirtualChannelsComponent.GetVirtualSourceDevice();

      // With no device, only the channel descriptors are refreshed, and each shows its placeholder
      // text.
      if (device == null)
      {
        NotifyPropertyChanged("VirtualTrackingChannelDescriptor");
        NotifyPropertyChanged("VirtualGestureChannelDescriptor");

        return;
      }
      // After a device change, the first output allowed for tracking and the first allowed for
      // gesture are subscribed automatically. The choice is made by IsChannelAllowed.
      var trackingChannel = device.Outputs.FirstOrDefault(c => IsChannelAllowed(c, ChannelDataType.Tracking));
      var gestureChannel = device.Outputs.FirstOrDefault(c => IsChannelAllowed(c, ChannelDataType.Gesture));

      Model.VirtualChannelsComponent.SubscribeToVirtualChannel(trackingChannel?.Id);
      NotifyPropertyChanged("VirtualTrackingChannelDescriptor");

      Model.VirtualChannelsComponent.SubscribeToVirtualChannel(gestureChannel?.Id);
      NotifyPropertyChanged("VirtualGestureChannelDescriptor");

    }

    private async void OnSelectVirtualTrackingChannel()
    {
      // The dialog is limited to the current device and to tracking channels, and it preselects
      // the first source channel of any type.
      using (var dialogViewModel = ViewModelFactory.CreateViewModel<SelectVirtualChannelDialogViewModel>())
      {
        dialogViewModel.VirtualDeviceId = Model.VirtualChannelsComponent.VirtualSourceDeviceId;
        dialogViewModel.AllowedChannelTypes = ChannelDataType.Tracking;
        dialogViewModel.SelectedVirtualChannel = Model.VirtualChannelsComponent.GetVirtualSourceChannels().FirstOrDefault();

        if (!await DialogServices.ShowDialog(dialogViewModel))
        {
          return;
        }

        // Confirming with no channel removes the subscribed tracking channel if there is one. When
        // no tracking channel is subscribed, control falls through and a null id is passed to
        // SubscribeToVirtualChannel.
        if (dialogViewModel.SelectedVirtualChannel == null)
        {
          if (Model.VirtualChannelsComponent.SubscribedVirtualChannels.Any(c => c.GetVirtualSourceChannel().DataType == ChannelDataType.Tracking))
          {
            var oldTrackingChannel = Model.VirtualChannelsComponent.SubscribedVirtualChannels.FirstOrDefault(c => c.GetVirtualSourceChannel().DataType == ChannelDataType.Tracking);
            // The unsubscribe uses the id of the subscribed channel's source channel, the same id
            // the descriptor getter stores in the model.
            Model.VirtualChannelsComponent.UnsubscribeFromVirtualChannel(oldTrackingChannel?.GetVirtualSourceChannel().Id);
            NotifyPropertyChanged("VirtualTrackingChannelDescriptor");
            return;
          }
        }

        Model.VirtualChannelsComponent.SubscribeToVirtualChannel(dialogViewModel.SelectedVirtualChannel?.Id);
        NotifyPropertyChanged("VirtualTrackingChannelDescriptor");
      }
    }

    private async void OnSelectVirtualGestureChannel()
    {
      // Same flow as the tracking selection, restricted to gesture channels, and it only changes
      // the gesture subscription and descriptor.
      using (var dialogViewModel = ViewModelFactory.CreateViewModel<SelectVirtualChannelDialogViewModel>())
      {
        dialogViewModel.VirtualDeviceId = Model.VirtualChannelsComponent.VirtualSourceDeviceId;
        dialogViewModel.AllowedChannelTypes = ChannelDataType.Gesture;
        dialogViewModel.SelectedVirtualChannel = Model.VirtualChannelsComponent.GetVirtualSourceChannels().FirstOrDefault();

        if (!await DialogServices.ShowDialog(dialogViewModel))
        {
          return;
        }

        if (dialogViewModel.SelectedVirtualChannel == null)
        {
          if (Model.VirtualChannelsComponent.SubscribedVirtualChannels.Any(c => c.GetVirtualSourceChannel().DataType == ChannelDataType.Gesture))
          {
            var oldGestureChannel = Model.VirtualChannelsComponent.SubscribedVirtualChannels.FirstOrDefault(c => c.GetVirtualSourceChannel().DataType == ChannelDataType.Gesture);
            Model.VirtualChannelsComponent.UnsubscribeFromVirtualChannel(oldGestureChannel?.GetVirtualSourceChannel().Id);
            NotifyPropertyChanged("VirtualGestureChannelDescriptor");
            return;
          }
        }

        Model.VirtualChannelsComponent.SubscribeToVirtualChannel(dialogViewModel.SelectedVirtualChannel?.Id);
        NotifyPropertyChanged("VirtualGestureChannelDescriptor");
      }
    }

    /// <summary>
    /// A null dataType allows any channel. A channel with no data type is rejected. Otherwise every
    /// flag of the channel's type must be set in dataType. Example: asking for Tracking accepts a
    /// Tracking channel, but it rejects a channel whose type is Tracking combined with Gesture. A
    /// channel type whose numeric value is zero passes any request, because HasFlag of zero is
    /// true.
    /// </summary>
    private bool IsChannelAllowed(IVirtualChannel virtualChannel, ChannelDataType? dataType)
    {
      if (dataType == null)
      {
        return true;
      }
      if (virtualChannel.DataType == null)
      {
        return false;
      }

      if (!dataType.Value.HasFlag(virtualChannel.DataType.Value))
      {
        return false;
      }

      return true;
    }

    }
}
