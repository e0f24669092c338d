/*
 * A recorder channel that passes live data through from a selected virtual source channel,
 * optionally storing it in the assigned recording, or replays samples from that recording. Live
 * data arrives through callbacks set on the VirtualChannelComponent in OnReady, and it is dropped
 * while IsPlaying. Playback is driven by calls to Play: each call fetches the samples between the
 * previous and the new time and queues them. A long-running worker task then drains the queue and
 * raises Data on its own thread. recodingAccessLock guards the recording and stream index shared
 * by these paths. The source device and channel ids are saved in metadata and selected again when
 * the item loads.
 */
namespace Aldatro.Workbench.GadgetManager.Model.ProjectItems
{
	using System;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.ComponentModel.Composition;
	using System.Threading;
	using System.Threading.Tasks;
	using Aldatro.Common;
	using Aldatro.Common.Model;
	using Aldatro.Common.Model.Channels;
	using Aldatro.Workbench.Framework.Model;
	using Aldatro.Workbench.Framework.Model.Components;
	using Aldatro.Workbench.Framework.Model.GadgetModel;
	using Aldatro.Workbench.Framework.Model.Services;

	[Export]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	public class RecorderChannelProjectItem : ProjectItemBase<RecorderProjectItem, RecorderChannelProjectItem.MetadataContractContent, object>, IRecordedVirtualChannel
	{
		#region constants

		public const string CurrentVersion = "1.0";
		public const string ProjectItemTypeId = "recorder-channel-item";

		#endregion constants

		#region imports

		[Import]
		private VirtualChannelComponent virtualChannelComponent;

		#endregion imports

		#region fields

		/// <summary>
		/// Guards recording and streamIndex as a pair, so a sample is never stored or fetched
		/// against a recording with the wrong stream index.
		/// </summary>
		private readonly object recodingAccessLock = new object();
		private RecordingProjectItem recording;
		private int streamIndex;
		/// <summary>
		/// The descriptor announced at the last playback start, kept so a restart raises
		/// DataFormatDescriptorChanged only when the recording's stream format differs.
		/// </summary>
		private ChannelDataFormatDescriptor lastPlaybackDataFormatDescriptor;
		/// <summary>
		/// MinValue marks that no playback position has been used yet; OnPlaybackStarted resets it
		/// to this value.
		/// </summary>
		TimeSpan lastPlaybackTimestamp = TimeSpan.MinValue;
		/// <summary>
		/// QueueSamples fills this queue and PlaybackWorker drains it on another thread, hence the
		/// concurrent queue. Each playback start replaces it with an empty one.
		/// </summary>
		ConcurrentQueue<IChannelData> playbackData = new ConcurrentQueue<IChannelData>();

		#endregion fields

		#region properties

		public VirtualChannelComponent VirtualChannelComponent => virtualChannelComponent;
		public RecorderProjectItem Recorder => ParentItem;

		public bool IsActive
		{
			// IsActive is true while replaying even if the live source is inactive; the
			// IsActiveChanged logic below relies on this OR.
			get { return IsPlaying || VirtualChannelComponent.IsVirtualSourceChannelActive; }
		}

		private bool isRecording;
		public bool IsRecording
		{
			get { return isRecording; }
			set { SetPropertyBackingField(ref isRecording, value, OnRecordingChanged); }
		}

		private bool isPlaying;

		public bool IsPlaying
		{
			get { return isPlaying; }
			set { SetPropertyBackingField(ref isPlaying, value, OnIsPlayingChanged); }
		}

		public IVirtualDevice SourceDevice
		{
			get { return VirtualChannelComponent.GetVirtualSourceDevice(); }
		}

		public IVirtualChannel SourceChannel
		{
			get { return VirtualChannelComponent.GetVirtualSourceChannel(); }
		}

		public ChannelDataType? DataType
		{
			get { return VirtualChannelComponent.GetVirtualSourceChannel()?.DataType; }
		}

		public ChannelDataFormatDescriptor DataFormatDescriptor
		{
			get
			{
				// When not playing, the descriptor comes from the live source channel; while
				// playing, it comes from the recording's stream, read under the lock.
				if (!IsPlaying) return VirtualChannelComponent.GetVirtualSourceChannel()?.DataFormatDescriptor;

				lock (recodingAccessLock)
				{
					return recording?.GetDataFomatDescriptor(streamIndex);
				}
			}
		}

		#endregion properties

		#region events

		public event EventHandler<ChannelDataEventArgs<IChannelData>> Data;
		public event EventHandler DataFormatDescriptorChanged;
		public event EventHandler IsActiveChanged;

		public event EventHandler PlayingChanged;
		public event EventHandler RecordingStopped;

		#endregion events

		#region public methods

		public void SetName(string name)
		{
			Name = name;
		}

		public void SetRecording(RecordingProjectItem recording, int streamIndex)
		{
			// Recording is switched off before the swap, so live data is not written into the new
			// recording until IsRecording is set again.
			IsRecording = false;
			lock (recodingAccessLock)
			{
				this.recording = recording;
				this.streamIndex = streamIndex;
			}
		}

		public void Play(TimeSpan playbackTime)
		{
			// TryGetSamples fills this list by ref inside the lock. Queueing happens after the
			// lock is released.
			var currentSamples = new List<RecordedSample>();
			lock(recodingAccessLock)
			{
				// On an early return the timestamp is left unchanged, so the next call asks again
				// from the same earlier position.
				if (recording == null) return;
				if (!recording.TryGetSamples(ref currentSamples, streamIndex, playbackTime, lastPlaybackTimestamp)) return;
			}
			QueueSamples(currentSamples);
			// Example: after Play(1s), a call to Play(1.5s) passes 1.5s with 1s as the previous
			// timestamp.
			lastPlaybackTimestamp = playbackTime;
		}

		#endregion public methods

		#region protected methods

		protected override void DisposeManaged()
		{
			VirtualChannelComponent.IsVirtualSourceChannelActiveChanged -= OnVirtualSourceChannelIsActiveChanged;
			// Cancel followed by Set wakes the worker at once instead of after its 50 ms wait, so
			// it can see the cancellation.
			taskCT?.Cancel();
			playbackEvent?.Set();
			base.DisposeManaged();
		}

		protected override void OnReady()
		{
			base.OnReady();
			// Live data and descriptor changes from the source channel reach this item only
			// through these two callbacks.
			VirtualChannelComponent.SetCallbacks(OnSourceVirtualChannelData, OnSourceVirtualChannelDataFormatDescriptorChanged);
			VirtualChannelComponent.IsVirtualSourceChannelActiveChanged += OnVirtualSourceChannelIsActiveChanged;

			// Subscribing to the sources is deferred to the scheduling services rather than done
			// during OnReady.
			SchedulingServices.EnqueueJob(() => VirtualChannelComponent.SubsribeToSources());
		}

		protected virtual void OnSourceData(IChannelData data)
		{
			// While playing, live data is neither recorded nor forwarded, so listeners receive
			// only replayed samples.
			if (IsPlaying) return;
			if (IsRecording)
			{
				RecordData(data);
			}
			// When not playing, live data is forwarded whether or not it is also being recorded.
			RaiseData(data);
		}

		protected override MetadataContractContent GetTypedMetadataContractContent()
		{
			var result = new MetadataContractContent();
			result.VirtualDeviceId = VirtualChannelComponent.VirtualSourceDeviceId;
			result.VirtualChannelId = VirtualChannelComponent.VirtualSourceChannelId;
			return result;
		}

		protected override void InitializeFromTypedContractContent(MetadataContractContent content)
		{
			base.InitializeFromTypedContractContent(content);
			// The device is selected before the channel, matching the pair saved by
			// GetTypedMetadataContractContent.
			VirtualChannelComponent.SelectVirtualSourceDevice(content.VirtualDeviceId);
			VirtualChannelComponent.SelectVirtualSourceChannel(content.VirtualChannelId);
		}

		#endregion protected methods

		#region private methods

		private void OnRecordingChanged()
		{
			if (isRecording)
			{
				OnRecordingStarted();
			}
			else
			{
				OnRecordingStopped();
			}
		}

		private void OnRecordingStarted()
		{
		}

		private void OnRecordingStopped()
		{
			RaiseRecordingStopped();
		}

		private void RaiseRecordingStopped()
		{
			RecordingStopped.Raise(this);
		}

		private void OnIsPlayingChanged()
		{
			if (IsPlaying)
			{
				OnPlaybackStarted();
			}
			else
			{
				OnPlaybackStopped();
			}
			RaisePlayingChanged();
		}

		private void RaisePlayingChanged()
		{
			PlayingChanged.Raise(this);
		}

		private AutoResetEvent playbackEvent;
		private CancellationTokenSource taskCT;

		/// <summary>
		/// Waits up to 50 ms or until signalled, then raises Data for every queued sample on this
		/// worker thread. The loop exits only once cancellation is requested and the queue is
		/// empty, so samples queued before a stop are still delivered.
		/// </summary>
		private void PlaybackWorker()
		{
			do
			{
				playbackEvent.WaitOne(50);
				while (playbackData.TryDequeue(out var dataSample))
				{
					RaiseData(dataSample);
				}
			}
			while (!taskCT.IsCancellationRequested || !playbackData.IsEmpty);
		}

		private void OnPlaybackStarted()
		{
			// The previous worker is cancelled and woken before the new event and token are
			// created, so it finishes on its own signal.
			lastPlaybackTimestamp = TimeSpan.MinValue;
			playbackData = new ConcurrentQueue<IChannelData>();
			taskCT?.Cancel();
			playbackEvent?.Set();
			playbackEvent = new AutoResetEvent(false);
			taskCT = new CancellationTokenSource();
			Task.Factory.StartNew(PlaybackWorker, taskCT.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
			
			// The static Equals also handles null, for example when no recording is set.
			var newlastPlaybackDataFormatDescriptor = recording?.GetDataFomatDescriptor(streamIndex);
			if (!Equals(newlastPlaybackDataFormatDescriptor, lastPlaybackDataFormatDescriptor)) RaiseDataFormatDescriptorChanged();
			lastPlaybackDataFormatDescriptor = newlastPlaybackDataFormatDescriptor;

			// If the live source is active, IsActive was already true and stays true, so no event
			// is needed; the same reasoning applies when playback stops.
			if (!VirtualChannelComponent.IsVirtualSourceChannelActive) OnIsActiveChanged();
		}

		private void OnPlaybackStopped()
		{
			taskCT?.Cancel();
			playbackEvent?.Set();
			if (!VirtualChannelComponent.IsVirtualSourceChannelActive) OnIsActiveChanged();
		}

		protected virtual void OnIsActiveChanged()
		{
			RaiseIsActiveChanged();
		}

		private void OnSourceDataFormatDescriptorChanged()
		{
			RaiseDataFormatDescriptorChanged();
		}

		private void RecordData(IChannelData data)
		{
			lock(recodingAccessLock)
			{
				if (recording == null) return;
				// The sample is stamped with the parent recorder's CurrentRecordingTime, not with
				// a time taken from the data.
				recording.AddSample(data, streamIndex, Recorder.CurrentRecordingTime);
			}
		}

		private void QueueSamples(IEnumerable<RecordedSample> samples)
		{
			// Only the data is queued and the timestamps are dropped; when samples are delivered
			// depends on how often Play is called.
			foreach (var sample in samples) playbackData.Enqueue(sample.Data);
			playbackEvent?.Set();
		}

		private void OnVirtualSourceChannelIsActiveChanged(object sender, EventArgs e)
		{
			// While playing, IsActive is true whatever the source's state, so a change in the
			// source cannot change it.
			if (IsPlaying) return;
			OnIsActiveChanged();
		}

		private void OnSourceVirtualChannelData(IChannelData data)
		{
			OnSourceData(data);
		}

		private void OnSourceVirtualChannelDataFormatDescriptorChanged()
		{
			if (IsPlaying) return;
			// A live format change ends any recording in progress before the new descriptor is
			// announced.
			if (IsRecording) IsRecording = false;
			OnSourceDataFormatDescriptorChanged();
		}

		private void RaiseIsActiveChanged()
		{
			IsActiveChanged.Raise(this);
		}

		private void RaiseData(IChannelData data)
		{
			Data.Raise(this, new ChannelDataEventArgs<IChannelData>(data));
		}

		private void RaiseDataFormatDescriptorChanged()
		{
			DataFormatDescriptorChanged.Raise(this);
		}

		#endregion private methods

		#region IVirtualChannel members

		IVirtualDevice IVirtualChannel.Device
		{
			// As an IVirtualChannel, this channel reports its parent recorder as its device.
			get { return Recorder; }
		}

		#endregion IVirtualChannel members

		#region nested types

		/// <summary>
		/// Persisted metadata: the ids of the selected virtual source device and channel.
		/// </summary>
		public class MetadataContractContent
		{
			public string VirtualDeviceId { get; set; }
			public string VirtualChannelId { get; set; }
		}

		[Export(typeof(IProjectItemFactory))]
		public class Factory : ProjectItemFactoryBase<RecorderChannelProjectItem>
		{
			public Factory() : base(RecorderChannelProjectItem.ProjectItemTypeId, RecorderChannelProjectItem.CurrentVersion) { }
		}

		#endregion nested types
	}
}
