/*
 * Base class for visualizer sections that receive channel data from the model's virtual channel
 * component. Once view services are initialized, it registers OnData and a format-change callback
 * with the component. It clears them on dispose or when the source device or channel is about to
 * change, and rebuilds them after a channel change. It also tracks whether the source is a
 * recorded channel, and for one it treats data as live only while that channel is not playing.
 * Overrides of OnSetupVisualization and OnTeardownVisualization must call base to keep the
 * PlayingChanged subscription balanced.
 */
using System;
using Aldatro.Common.Model;
using Aldatro.Common.Model.Channels;
using Aldatro.Workbench.Framework.Model;
using Aldatro.Workbench.Framework.Model.GadgetModel;


namespace Aldatro.Workbench.Analyzer.PresentationModel.ViewModels
{
    public class VisualizerSectionViewModelBase<TModel> : AnalyzerSectionViewModelBase<TModel>
        where TModel : class, IVirtualChannelComponentProjectItem, IRenamableModel
    {
        public VisualizerSectionViewModelBase(string caption)
            : base(null, null, caption)
        {
        }

        #region Public Properties

        public ChannelDataFormatDescriptor DataFormatDescriptor
        {
            get { return dataFormatDescriptor; }
            private set
            {
                // Passes OnDataFormatDescriptorChanged to SetPropertyBackingField as the change
                // callback.
                SetPropertyBackingField(ref dataFormatDescriptor, value, OnDataFormatDescriptorChanged);
            }
        }

        /// <summary>
        /// True while the source channel is a recorded one. Set in OnSetupVisualization.
        /// </summary>
        public bool RecordedChannelVisualizer
        {
            get { return recordedChannnelVisualizer; }
            private set
            {
                SetPropertyBackingField(ref recordedChannnelVisualizer, value);
            }
        }

        /// <summary>
        /// Always true for a live source. For a recorded channel it is the inverse of IsPlaying,
        /// kept current by RecordedChannelOnPlayingChanged.
        /// </summary>
        public bool IsDataLive
        {
            get { return isDataLive; }
            private set
            {
                SetPropertyBackingField(ref isDataLive, value);
            }
        }

        public bool IsChannelInCorrectMode => Model.IsChannelInCorrectMode;

        #endregion

        #region Protected Functions

        /// <summary>
        /// Visualization starts only once view services exist, not when the model is subscribed.
        /// </summary>
        protected override void OnViewServicesInitialized()
        {
            base.OnViewServicesInitialized();
            SetupVisualization();
        }

        protected override void DisposeManaged()
        {
            // Clears the component callbacks and the PlayingChanged handler before base disposal.
            TeardownVisualization();
            base.DisposeManaged();
        }

        protected override void OnSubscribeToModel()
        {
            base.OnSubscribeToModel();

            Model.VirtualChannelComponent.IsVirtualSourceChannelActiveChanged += OnVirtualSourceChannelIsActiveChanged;
            Model.VirtualChannelComponent.VirtualSourceDeviceChanging += OnVirtualSourceDeviceChanging;
            Model.VirtualChannelComponent.VirtualSourceDeviceChanged += OnVirtualSourceDeviceChanged;
            Model.VirtualChannelComponent.VirtualSourceChannelChanging += OnVirtualSourceChannelChanging;
            Model.VirtualChannelComponent.VirtualSourceChannelChanged += OnVirtualSourceChannelChanged;

            // Notifies every property so bindings re-read their values from the newly attached
            // model.
            NotifyAllPropertiesChanged();
        }

        protected override void OnUnsubscribeFromModel()
        {
            Model.VirtualChannelComponent.IsVirtualSourceChannelActiveChanged -= OnVirtualSourceChannelIsActiveChanged;
            Model.VirtualChannelComponent.VirtualSourceDeviceChanging -= OnVirtualSourceDeviceChanging;
            Model.VirtualChannelComponent.VirtualSourceDeviceChanged -= OnVirtualSourceDeviceChanged;
            Model.VirtualChannelComponent.VirtualSourceChannelChanging -= OnVirtualSourceChannelChanging;
            Model.VirtualChannelComponent.VirtualSourceChannelChanged -= OnVirtualSourceChannelChanged;

            base.OnUnsubscribeFromModel();
        }

        private void OnVirtualSourceChannelIsActiveChanged(object sender, EventArgs e)
        {
            NotifyPropertyChanged(nameof(IsChannelInCorrectMode));
        }

        /// <summary>
        /// Resolves the channel from the model on each call, so it returns whichever channel is
        /// selected at that moment, or null.
        /// </summary>
        protected IVirtualChannel GetVirtualChannel()
        {
            return Model.VirtualChannelComponent.GetVirtualSourceChannel();
        }

        protected virtual void OnDataFormatDescriptorChanged()
        {
        }

        /// <summary>
        /// Receives channel data through the callback registered in SubscribeToChannel. Does
        /// nothing by default.
        /// </summary>
        protected virtual void OnData(IChannelData data)
        {
        }

        protected virtual void OnVirtualSourceChannelChanged(EventArgs e)
        {
        }

        protected virtual void OnVirtualSourceDeviceChanged(EventArgs e)
        {
        }

        protected virtual void OnVirtualSourceDeviceChanging(EventArgs e)
        {
        }

        /// <summary>
        /// Overrides should call base. It sets RecordedChannelVisualizer and IsDataLive and
        /// attaches the PlayingChanged handler that OnTeardownVisualization detaches.
        /// </summary>
        protected virtual void OnSetupVisualization()
        {
            IRecordedVirtualChannel recordedVirtualChannel = Model.VirtualChannelComponent.GetVirtualSourceChannel() as IRecordedVirtualChannel;
            if (recordedVirtualChannel != null)
            {
                // Visualizing recorded data
                RecordedChannelVisualizer = true;
                IsDataLive = !recordedVirtualChannel.IsPlaying;
                recordedVirtualChannel.PlayingChanged += RecordedChannelOnPlayingChanged;
            }
            else
            {
                RecordedChannelVisualizer = false;
                IsDataLive = true;
            }
        }

        private void RecordedChannelOnPlayingChanged(object sender, EventArgs eventArgs)
        {
            // Re-reads the current channel instead of using sender, and ignores the event if the
            // selection is no longer a recorded channel.
            IRecordedVirtualChannel recordedVirtualChannel = Model.VirtualChannelComponent.GetVirtualSourceChannel() as IRecordedVirtualChannel;
            if (recordedVirtualChannel != null)
            {
                IsDataLive = !recordedVirtualChannel.IsPlaying;
            }
        }

        protected virtual void OnTeardownVisualization()
        {
            IRecordedVirtualChannel recordedVirtualChannel = Model.VirtualChannelComponent.GetVirtualSourceChannel() as IRecordedVirtualChannel;
            if (recordedVirtualChannel != null)
            {
                recordedVirtualChannel.PlayingChanged -= RecordedChannelOnPlayingChanged;
            }
        }

        #endregion

        #region Private Functions

        private void SubscribeToChannel()
        {
            IVirtualChannel virtualChannel = GetVirtualChannel();
            // Writes the backing field directly, so no notification or
            // OnDataFormatDescriptorChanged call happens here. With no channel selected, the
            // descriptor becomes null and no callbacks are set.
            dataFormatDescriptor = virtualChannel?.DataFormatDescriptor;
            if (virtualChannel == null)
            {
                return;
            }

            Model.VirtualChannelComponent.SetCallbacks(OnData, OnPrivateDataFormatDescriptorChanged);
        }

        private void UnsubscribeFromChannel()
        {
            // Clears the field first, then clears both callbacks only if a channel still resolves.
            dataFormatDescriptor = null;
            IVirtualChannel virtualChannel = GetVirtualChannel();
            if (virtualChannel == null)
            {
                return;
            }

            Model.VirtualChannelComponent.SetCallbacks(null, null);
        }

        private void SetupVisualization()
        {
            // On setup, callbacks are registered before subclass setup runs. TeardownVisualization
            // reverses this: subclass teardown runs before the callbacks are removed.
            SubscribeToChannel();
            OnSetupVisualization();
        }

        private void TeardownVisualization()
        {
            OnTeardownVisualization();
            UnsubscribeFromChannel();
        }

        private void OnVirtualSourceChannelChanging(object sender, EventArgs e)
        {
            // Runs while the old channel is still selected, so the PlayingChanged handler is
            // detached from that channel before teardown.
            IRecordedVirtualChannel recordedVirtualChannel = Model.VirtualChannelComponent.GetVirtualSourceChannel() as IRecordedVirtualChannel;
            if (recordedVirtualChannel != null)
            {
                recordedVirtualChannel.PlayingChanged -= RecordedChannelOnPlayingChanged;
            }
            TeardownVisualization();
        }

        private void OnVirtualSourceChannelChanged(object sender, EventArgs e)
        {
            // Rebuilds the subscriptions and the recorded state for the new channel, refreshes the
            // mode binding, then lets subclasses react.
            SetupVisualization();
            NotifyPropertyChanged(nameof(IsChannelInCorrectMode));

            OnVirtualSourceChannelChanged(e);
        }

        private void OnVirtualSourceDeviceChanged(object sender, EventArgs e)
        {
            OnVirtualSourceDeviceChanged(e);
        }

        private void OnVirtualSourceDeviceChanging(object sender, EventArgs e)
        {
            // Only tears down. OnVirtualSourceDeviceChanged sets nothing up, so rebuilding depends
            // on OnVirtualSourceChannelChanged.
            TeardownVisualization();
            OnVirtualSourceDeviceChanging(e);
        }

        private void OnPrivateDataFormatDescriptorChanged()
        {
            // Format callback from the component: re-reads the descriptor from the current
            // channel, assigns it through the notifying setter, then invokes the subclass hook.
            IVirtualChannel virtualChannel = GetVirtualChannel();
            DataFormatDescriptor = virtualChannel?.DataFormatDescriptor;
            OnDataFormatDescriptorChanged();
        }

        #endregion

        #region Private Variables

        private bool isDataLive = false;
        private bool recordedChannnelVisualizer = false;
        private ChannelDataFormatDescriptor dataFormatDescriptor;

        #endregion
    }
}
