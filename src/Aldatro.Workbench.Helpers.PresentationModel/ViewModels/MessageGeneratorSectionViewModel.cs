/*
 * Drives the message generator: the user picks a MessageType, the view model creates the matching
 * Data input object, and every change to that object rebuilds the Message text through the model's
 * generate methods. GetMessage swaps in a fresh input object and moves the PropertyChanged
 * subscription to it. UpdateMessage reads the current object, whatever its type, and regenerates
 * the text. The code format flag lives on the model, so toggling it also regenerates the message.
 */
using Aldatro.Common.PresentationModel;
using Aldatro.Common.PresentationModel.ViewModels;
using Aldatro.Workbench.Framework.PresentationModel.ViewModels;
using Aldatro.Workbench.Helpers.Model;
using static Aldatro.Workbench.Helpers.Model.MessageGeneratorProjectItem;
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace Aldatro.Workbench.Helpers.PresentationModel.ViewModels
{
    [Export, PartCreationPolicy(CreationPolicy.NonShared)]
    public class MessageGeneratorSectionViewModel : SectionViewModelBase<MessageGeneratorProjectItem>
    {
        /// <summary>
        /// Defaults to DeviceConfiguration (value 0), so the first GetMessage builds a device
        /// configuration input.
        /// </summary>
        private MessageType selectedMessage;
        private string message;
        private Data data;
        private bool enableSamplesSetting;

        public MessageGeneratorSectionViewModel()
            : base(null, null, "Message Generator")
        {
        }


        /// <summary>
        /// Builds the initial input object and message once the model is available, since
        /// GetMessage reads Model.
        /// </summary>
        protected override void OnSubscribeToModel()
        {
            GetMessage();
        }

        public string Message
        {
            get { return message; }
            set 
            { 
                message = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Stored on the model rather than here. The setter only regenerates, and UpdateMessage
        /// raises the change for Message, not for EnableCodeFormat.
        /// </summary>
        public bool EnableCodeFormat
        {
            get { return Model.CodeFormat; }
            set 
            { 
                Model.CodeFormat = value;
                UpdateMessage();
            }
        }

        /// <summary>
        /// True only while the Enable input has Enable selected; recomputed on each Enable
        /// regeneration.
        /// </summary>
        public bool EnableSamplesSetting
        {
            get { return enableSamplesSetting; }
            set 
            { 
                enableSamplesSetting = value;
                NotifyPropertyChanged();
            }
        }

        public List<MessageType> Messages => Enum.GetValues(typeof(MessageType)).Cast<MessageType>().ToList();

        /// <summary>
        /// Every selection change rebuilds the input from scratch through GetMessage, so values
        /// entered for the previous type are lost, even when the same type is selected again.
        /// </summary>
        public MessageType SelectedMessage
        {
            get { return selectedMessage; }
            set 
            {
                selectedMessage = value;
                NotifyPropertyChanged();
                GetMessage();
            }
        }

        public Data Data
        {
            get { return data; }
            set 
            { 
                data = value;
                NotifyPropertyChanged();
            }
        }

        private void GetMessage()
        {
            // Unhooks the old object before replacing it; otherwise edits to a discarded input
            // would still rebuild the message for the new one.
            if (Data != null)
            {
                Data.PropertyChanged -= OnNotifyPropertyChanged;
            }

            // Each case assigns a new, empty input, so the message built here reflects default
            // values. For DeviceConfiguration, NullCheck turns the three empty sub-objects into
            // null before the call.
            switch (SelectedMessage)
            {
                case MessageType.DeviceConfiguration:
                    Data = new DeviceConfiguration();
                    if (Data is DeviceConfiguration deviceConfiguration)
                    {
                        deviceConfiguration.NullCheck();
                        
                        Message = Model.GenerateDeviceConfigurationMessage(
                            deviceConfiguration?.NumberOfTrackedTouches,
                            deviceConfiguration?.TrackingMinDistanceMove,
                            deviceConfiguration?.SubTouchActiveArea,
                            deviceConfiguration?.ReferenceSignalConfig,
                            deviceConfiguration?.SizeRestriction,
                            deviceConfiguration?.DetectionMode,
                            deviceConfiguration?.NumberOfReportedTouches,
                            deviceConfiguration?.HidDisplaySize);
                    }
                    break;
                case MessageType.Enable:
                    Data = new Enable();
                    if (Data is Enable enable)
                    {
                        // Samples is sent only when Enable is selected, with 0 in place of an
                        // unset count. Enable with Samples null sends 0, Enable with 5 sends 5,
                        // and any other choice sends null.
                        Message = Model.GenerateEnableMessage(
                            enable.SelectedEnable,
                            enable.SelectedEnable == EnableMessage.Enable ? enable.Samples ?? 0 : (int?)null);

                        EnableSamplesSetting = enable.SelectedEnable == EnableMessage.Enable;
                    }
                    break;
                case MessageType.OperationMode:
                    Data = new OperationMode();
                    if (Data is OperationMode opMode)
                    {

                        // The second argument is always true, here and in UpdateMessage.
                        Message = Model.GenerateOperationModeMessage(
                        opMode.OpMode, true);
                    }
                    break;
                case MessageType.Frequency:
                    {
                        Data = new Frequency();
                        if (Data is Frequency frequency)
                        {
                            Message = Model.GenerateFrequencyMessage(
                                frequency?.Finger,
                                frequency?.Idle);
                        }
                        break;
                    }
                // An out-of-range SelectedMessage leaves Data unchanged, so the handler below is
                // reattached to the same object.
                default:
                    break;
            }
            Data.PropertyChanged += OnNotifyPropertyChanged;
        }
        private void OnNotifyPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            UpdateMessage();
        }
 
        /// <summary>
        /// Regenerates from the current input, choosing the generator by the runtime type of Data.
        /// The branches mirror GetMessage but reuse the existing object and its edited values.
        /// </summary>
        private void UpdateMessage()
        {
            if (Data is DeviceConfiguration deviceConfiguration)
            {
                // Drops empty sub-objects again, since a cleared field can leave one with no set
                // members.
                deviceConfiguration.NullCheck();
                Message = Model.GenerateDeviceConfigurationMessage(
                          deviceConfiguration.NumberOfTrackedTouches,
                          deviceConfiguration.TrackingMinDistanceMove,
                          deviceConfiguration.SubTouchActiveArea,
                          deviceConfiguration.ReferenceSignalConfig,
                          deviceConfiguration.SizeRestriction,
                          deviceConfiguration.DetectionMode,
                          deviceConfiguration.NumberOfReportedTouches,
                          deviceConfiguration.HidDisplaySize);
            }
            else if (Data is Enable enable)
            {
                Message = Model.GenerateEnableMessage(
                          enable.SelectedEnable,
                          enable.SelectedEnable == EnableMessage.Enable ? enable.Samples ?? 0 : (int?)null);

                EnableSamplesSetting = enable.SelectedEnable == EnableMessage.Enable;
            }
            else if (Data is OperationMode opMode)
            {
                Message = Model.GenerateOperationModeMessage(
                          opMode.OpMode, true);
            }
            else if (Data is Frequency frequency)
            {
                Message = Model.GenerateFrequencyMessage(
                          frequency.Finger,
                          frequency.Idle);
            }

           // Raised explicitly so listeners refresh even when Data matched no branch and Message
           // was not reassigned.
           NotifyPropertyChanged("Message");
        }
    }
}
