using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Aldatro.Common.Configuration;
using Aldatro.Common.Model;
using Aldatro.Common.PresentationModel.ViewModels;
using Aldatro.Common.ZForce.Communication;
using Aldatro.Workbench.GadgetManager.Model.ProjectItems;

namespace Aldatro.Workbench.GadgetManager.PresentationModel.ViewModels
{
    /// <summary>
    /// ViewModel for the gadget manager main area control panel for managing zForce devices
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class VirtualZForceDeviceControlPanelSectionViewModel : GadgetManagerSectionViewModelBase<VirtualZForceDeviceProjectItem>, IPresentableBrowseCallback
    {
        /// <summary>
        /// Configuration services for reading control module configuration
        /// </summary>
        [Import]
        private IConfigurationServices configurationServices;

        /// <summary>
        /// Gets or sets a value indicating whether device selection is enabled or not
        /// </summary>
        public bool DeviceSelectionEnabled { get; set; } = true;

        /// <summary>
        /// Gets a descriptor of the selected zForce device
        /// </summary>
        [PresentableProperty("zForce Device", VisibilityEnabler = typeof(DigitizerSelectionEnabler), IsValidatable = false, Usage = PresentableUsage.Browsable)]
        public string ZForceDeviceDescriptor
        {
            // Shows the connected device's name. Without one, falls back to the stored type and
            // index, e.g. "Selected device not connected (Core 0)", or to a placeholder when
            // either is unset.
            get
            {
                var device = this.Model.GetZForceDevice();
                if (device != null)
                {
                    return device.Name;
                }

                if (this.Model.ZForceDeviceIndex.HasValue && this.Model.ZForceDeviceType.HasValue)
                {
                    return string.Format("Selected device not connected ({0} {1})", this.Model.ZForceDeviceType, this.Model.ZForceDeviceIndex);
                }

                return "(No zForce device selected)";
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the LEDs shall use a fixed amplitude or be operated in normal auto adjust mode
        /// </summary>
        [PresentableProperty("Use Fixed LED Level", VisibilityEnabler = typeof(DigitizerCoreOptionEnabler), IsValidatable = false)]
        public bool UseFixedLedLevel
        {
            get
            {
                return this.Model.UseFixedLedLevel;
            }

            // FixedLedLevel is notified as well, so the view re-reads it after the fixed level
            // mode is switched.
            set
            {
                this.Model.UseFixedLedLevel = value;
                this.NotifyPropertyChanged(nameof(this.UseFixedLedLevel));
                this.NotifyPropertyChanged(nameof(this.FixedLedLevel));
            }
        }

        /// <summary>
        /// Gets or sets the amplitude to use for LEDs if using a fixed amplitude
        /// </summary>
        [PresentableProperty("Fixed LED Level", VisibilityEnabler = typeof(DigitizerCoreOptionEnabler), IsValidatable = false, MinValue = 0, MaxValue = 255)]
        public int FixedLedLevel
        {
            get
            {
                return this.Model.FixedLedLevel;
            }

            // The presentable range 0 to 255 matches the byte the model stores. The cast keeps
            // only the low eight bits, so 256 would be stored as 0.
            set
            {
                this.Model.FixedLedLevel = (byte) value;
                this.NotifyPropertyChanged(nameof(this.FixedLedLevel));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the digitizer shall be enabled or disabled
        /// </summary>
        [PresentableProperty("Is Enabled", VisibilityEnabler = typeof(DigitizerOptionEnabler), IsValidatable = false)]
        public bool IsEnabled
        {
            // An unknown (null) state is shown as disabled.
            get
            {
                var isEnabled = this.Model.IsEnabled;
                return isEnabled.HasValue ? isEnabled.GetValueOrDefault() : false;
            }

            set
            {
                this.Model.SetEnabled(value);
                this.NotifyPropertyChanged(nameof(this.IsEnabled));
            }
        }

        /// <summary>
        /// Gets a list of available digitizer modes
        /// </summary>
        public IEnumerable<DigitizerMode> SupportedModes { get { return this.supportedModes; } }

        /// <summary>
        /// Gets a value indicating whether a zForce device is currently connected
        /// </summary>
        public bool DigitizerAvailable
        {
            get
            {
                return this.Model.GetZForceDigitizer() != null;
            }
        }

        /// <summary>
        /// Gets or sets the selected mode
        /// </summary>
        public DigitizerMode SelectedMode
        {
            // Without a mode from the model this falls back to Detection, even when configuration
            // has removed Detection from SupportedModes.
            get
            {
                var mode = this.Model.Mode;
                return mode.HasValue ? mode.GetValueOrDefault() : DigitizerMode.Detection;
            }

            set
            {
                this.Model.SetMode(value);
                this.NotifyPropertyChanged(nameof(this.SelectedMode));
            }
        }

        /// <summary>
        /// List of supported modes
        /// </summary>
        private List<DigitizerMode> supportedModes = new List<DigitizerMode>();

        /// <summary>
        /// List of modes disallowed by configuration
        /// </summary>
        private List<DigitizerMode> configurationModeFilter = new List<DigitizerMode>();

        /// <summary>
        /// Initializes a new instance of the <see cref="VirtualZForceDeviceControlPanelSectionViewModel"/> class
        /// </summary>
        public VirtualZForceDeviceControlPanelSectionViewModel()
            : base(null, null, "Control Panel")
        {
        }

        /// <inheritdoc />
        protected override void OnSubscribeToModel()
        {
            // Handlers are attached before the modes are requested, so device changes raised while
            // the request is pending still reach this section.
            base.OnSubscribeToModel();

            this.Model.ZForceDeviceConnected += this.OnZForceDeviceConnected;
            this.Model.ZForceDeviceDisconnected += this.OnZForceDeviceDisconnected;
            this.Model.ZForceDeviceChanged += this.OnZForceDeviceChanged;
            this.Model.IsDataStreamEnabledChanged += this.OnIsDataStreamEnabledChanged;
            this.Model.ModeChanged += this.OnModeChanged;
            this.GetModes();
        }

        /// <inheritdoc />
        protected override void OnUnsubscribeFromModel()
        {
            // Mirrors OnSubscribeToModel in reverse, so the base class is unsubscribed last.
            this.Model.ZForceDeviceConnected -= this.OnZForceDeviceConnected;
            this.Model.ZForceDeviceDisconnected -= this.OnZForceDeviceDisconnected;
            this.Model.ZForceDeviceChanged -= this.OnZForceDeviceChanged;
            this.Model.IsDataStreamEnabledChanged -= this.OnIsDataStreamEnabledChanged;
            this.Model.ModeChanged -= this.OnModeChanged;

            base.OnUnsubscribeFromModel();
        }

        /// <inheritdoc />
        protected override void OnCompositionCompleted()
        {
            // Configuration is read here rather than in the constructor because the imported
            // configurationServices is only set once composition has run.
            base.OnCompositionCompleted();
            // The property raises no change notification itself. It is assigned before the
            // notifications below, so DigitizerSelectionEnabler sees the configured value when the
            // descriptor is refreshed.
            this.DeviceSelectionEnabled = this.configurationServices.GetModule<GadgetManagerConfiguration>().DeviceControlPanelDeviceSelectionEnabled;

            if (!this.configurationServices.GetModule<GadgetManagerConfiguration>().DeviceControlPanelModeDetectionEnabled)
            {
                this.configurationModeFilter.Add(DigitizerMode.Detection);
            }

            if (!this.configurationServices.GetModule<GadgetManagerConfiguration>().DeviceControlPanelModePdSignalsEnabled)
            {
                this.configurationModeFilter.Add(DigitizerMode.PdSignals);
            }

            if (!this.configurationServices.GetModule<GadgetManagerConfiguration>().DeviceControlPanelModeLedLevelsEnabled)
            {
                this.configurationModeFilter.Add(DigitizerMode.LedLevels);
            }

            if (!this.configurationServices.GetModule<GadgetManagerConfiguration>().DeviceControlPanelModeDetectionHidEnabled)
            {
                this.configurationModeFilter.Add(DigitizerMode.DetectionHid);
            }

            if (!this.configurationServices.GetModule<GadgetManagerConfiguration>().DeviceControlPanelModeGesturesEnabled)
            {
                this.configurationModeFilter.Add(DigitizerMode.Gestures);
            }

            // GetModes may finish before or after this point. Filtering both here and there keeps
            // the list free of disallowed modes whichever finishes last. Except also drops
            // duplicates.
            this.supportedModes = this.supportedModes.Except(this.configurationModeFilter).ToList();

            this.NotifyPropertyChanged(nameof(this.ZForceDeviceDescriptor));
            this.NotifyPropertyChanged(nameof(this.SupportedModes));
        }

        /// <summary>
        /// Get the supported modes of the ZForce digitizer
        /// </summary>
        private async void GetModes()
        {
            var supportedModes = await this.Model.GetSupportedModesAsync();
            // When no modes are returned, the previous list is kept and filtered again.
            if (supportedModes != null)
            {
                this.supportedModes = supportedModes.ToList();
            }

            this.supportedModes = this.supportedModes.Except(this.configurationModeFilter).ToList();
            this.NotifyPropertyChanged(nameof(this.SupportedModes));
            this.NotifyPropertyChanged(nameof(this.SelectedMode));
        }

        /// <summary>
        /// Event handler called when IsEnabled has changed
        /// </summary>
        /// <param name="sender">Origin of the event.</param>
        /// <param name="e">Event information.</param>
        private void OnIsDataStreamEnabledChanged(object sender, System.EventArgs e)
        {
            this.NotifyPropertyChanged(nameof(this.IsEnabled));
        }

        /// <summary>
        /// Event handler called when the ZForce mode has changed
        /// </summary>
        /// <param name="sender">Origin of the event.</param>
        /// <param name="e">Event information.</param>
        private void OnModeChanged(object sender, System.EventArgs e)
        {
            // SupportedModes is re-notified too, so the view can match the new selection against
            // the list.
            this.NotifyPropertyChanged(nameof(this.SelectedMode));
            this.NotifyPropertyChanged(nameof(this.SupportedModes));
        }

        /// <summary>
        /// Event handler called when the user selects a ZForce device to use
        /// </summary>
        private async void OnSelectZForceDevice()
        {
            // The dialog view model is disposed on every path, including cancel.
            using (var dialogViewModel = this.ViewModelFactory.CreateViewModel<SelectZForceDeviceDialogViewModel>())
            {
                dialogViewModel.GadgetConnectionDescriptor = this.Model.ParentItem.ZForceGadgetConnectionDescriptor;
                dialogViewModel.SelectedDevice = this.Model.GetZForceDigitizer();

                var isOk = await this.DialogServices.ShowDialog(dialogViewModel, null, true);
                // On cancel the current selection is left unchanged.
                if (!isOk)
                {
                    return;
                }

                // With no device chosen in the dialog, both type and index are passed as null.
                this.Model.SelectDevice(dialogViewModel.SelectedDevice?.DeviceType, dialogViewModel.SelectedDevice?.DeviceIndex, false);

                // Raised explicitly because the descriptor has no setter that would notify.
                this.NotifyPropertyChanged(nameof(this.ZForceDeviceDescriptor));
            }
        }

        /// <summary>
        /// Event handler called when the ZForce device is connected
        /// </summary>
        /// <param name="sender">Origin of the event</param>
        /// <param name="e">Event information</param>
        private void OnZForceDeviceConnected(object sender, System.EventArgs e)
        {
            // The modes arrive later; GetModes raises its own notifications when they do. The
            // notification below covers the rest straight away.
            this.GetModes();
            // The last known state is only restored for the document that is currently active.
            if (this.DocumentViewModel.IsActive)
            {
                this.Model.RestoreLastKnownState();
            }

            this.NotifyAllPropertiesChanged();
        }

        /// <summary>
        /// Event handler called when the ZForce device is disconnected
        /// </summary>
        /// <param name="sender">Origin of the event</param>
        /// <param name="e">Event information</param>
        private void OnZForceDeviceDisconnected(object sender, System.EventArgs e)
        {
            this.NotifyAllPropertiesChanged();
        }

        /// <summary>
        /// Event handler called when the active digitizer device has changed
        /// </summary>
        /// <param name="sender">Origin of the event</param>
        /// <param name="e">Event information</param>
        private void OnZForceDeviceChanged(object sender, System.EventArgs e)
        {
            this.GetModes();
            this.NotifyAllPropertiesChanged();
        }

        /// <inheritdoc />
        void IPresentableBrowseCallback.NotifyBrowse(object parameter)
        {
            this.OnSelectZForceDevice();
        }

        /// <summary>
        /// Determines whether the Digitizer specific options shall be visible for this DocumentViewModel
        /// </summary>
        private class DigitizerOptionEnabler : PresentablePropertyVisibilityEnabler<VirtualZForceDeviceControlPanelSectionViewModel>
        {
            /// <inheritdoc />
            public override bool IsVisible
            {
                get
                {
                    return this.ViewModel.Model.GetZForceDigitizer() != null;
                }
            }
        }

        /// <summary>
        /// Determines whether the Digitizer core specific options shall be visible for this DocumentViewModel
        /// </summary>
        private class DigitizerCoreOptionEnabler : PresentablePropertyVisibilityEnabler<VirtualZForceDeviceControlPanelSectionViewModel>
        {
            /// <inheritdoc />
            public override bool IsVisible
            {
                get
                {
                    // Visible only for a connected device of type Core.
                    return this.ViewModel.Model.GetZForceDigitizer() != null && 
                        this.ViewModel.Model.GetZForceDigitizer().DeviceType == Common.ZForce.Communication.ZForceDeviceType.Core;
                }
            }
        }

        /// <summary>
        /// Determines whether the device selection options shall be visible for this DocumentViewModel
        /// </summary>
        private class DigitizerSelectionEnabler : PresentablePropertyVisibilityEnabler<VirtualZForceDeviceControlPanelSectionViewModel>
        {
            /// <inheritdoc />
            public override bool IsVisible
            {
                get
                {
                    return this.ViewModel.DeviceSelectionEnabled;
                }
            }
        }
    }
}
