/*
 * Buffers timestamped samples from a set of recorder channels in memory, one list per channel, and
 * lets playback code read them back by index or by time window. SetupStreams must run before
 * AddSample or the read methods, because they all index into the array it builds. When the
 * recording runs past a growing time limit, AddSample moves the buffered samples out to appended
 * CSV files and marks the recording as missing data, and a final append happens when a channel
 * stops. The streams are saved to and loaded from a binary custom-data file, and can also be
 * written as one CSV per stream. Locking has two levels: the array object guards stream lookup and
 * each stream list guards its own contents.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Aldatro.Common.Logging;
using Aldatro.Common.Model;
using Aldatro.Common.Model.Channels;
using Aldatro.Common.Serialization;
using Aldatro.Common.Utils;
using Aldatro.Workbench.Framework.Model;


namespace Aldatro.Workbench.GadgetManager.Model.ProjectItems
{
    /// <summary>
    /// MEF creates a new instance for each import (NonShared), and the nested Factory builds items
    /// under the type id and version below.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class RecordingProjectItem : ProjectItemBase<RecorderProjectItem,
                                                         RecordingProjectItem.MetadataContractContent,
                                                         RecordingProjectItem.UserStateContractContent>,
                                         IRenamableModel, ILoggable
    {
        public const string CurrentVersion = "1.0";

        public const string ProjectItemTypeId = "recording-item";

        /// <summary>
        /// Custom data is kept in a file, and GetCustomDataFileExtension gives its extension as
        /// "dat".
        /// </summary>
        public override CustomDataStreamType CustomDataStreamType
        {
            get { return CustomDataStreamType.File; }
        }


        public DateTime StartTime
        {
            get { return startTime; }
            internal set
            {
                SetPropertyBackingField(ref startTime, value, OnStartTimeChanged);
            }
        }
        private DateTime startTime;

        public event EventHandler StartTimeChanged;


        public TimeSpan Duration
        {
            get { return duration; }
            internal set
            {
                SetPropertyBackingField(ref duration, value, OnDurationChanged);
            }
        }
        private TimeSpan duration;

        public event EventHandler DurationChanged;


        public bool IsSaved
        {
            get { return isSaved; }
            internal set
            {
                SetPropertyBackingField(ref isSaved, value, OnSavedStateChanged);
            }
        }
        private bool isSaved;

        public event EventHandler SavedStateChanged;


        /// <summary>
        /// Base limit in minutes before the first partial export. Each export already done raises
        /// the limit by another 5 minutes (see AddSample).
        /// </summary>
        const int maximumNumberOfMinutes = 5;

        /// <summary>
        /// Count of partial CSV exports since the start time last changed. It moves the export
        /// threshold in AddSample.
        /// </summary>
        private int numberOfPartialExports;

        public string Description
        {
            get
            {
                return null;
            }
        }


        public RecorderProjectItem Recorder
        {
            get { return ParentItem; }
        }

        /// <summary>
        /// One channel's samples, together with that channel's name and data format. The binary
        /// file and the CSV file names both reuse these.
        /// </summary>
        public class RecordedSampleStream : List<RecordedSample>
        {
            public ChannelDataFormatDescriptor DataFormatDescriptor { get; set; }
            public string Name { get; set; }
        }

        /// <summary>
        /// One stream per recorder channel, in the order SetupStreams received them, and
        /// streamIndex arguments index into this array. It is null until SetupStreams or
        /// UnpackCustomData assigns it.
        /// </summary>
        private RecordedSampleStream[] sampleStreams;

        /// <summary>
        /// Lets the stop-time export in OnRecorderChannelStopped run only once per SetupStreams
        /// call, even though each channel raises its own stop event.
        /// </summary>
        private bool finalExportDone;

        /// <summary>
        /// Stream order follows the enumeration order of recorders, so callers must pass the same
        /// position as streamIndex to AddSample. The sequence is enumerated twice: once to build
        /// the streams and once to hook the stop events.
        /// </summary>
        public void SetupStreams(IEnumerable<RecorderChannelProjectItem> recorders)
        {
            sampleStreams = recorders.Select(r => new RecordedSampleStream()
                {
                    DataFormatDescriptor = r.DataFormatDescriptor, 
                    Name = r.Name
                }
                ).ToArray();

            Duration = TimeSpan.FromSeconds(0);
            // Cleared so that the stop-time export can run again for this new set of streams.
            finalExportDone = false;

            foreach (var r in recorders)
            {
                r.RecordingStopped += OnRecorderChannelStopped;
            }
        }

        public override bool IsPrivate
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Only a recording that has been saved is included in the project contract.
        /// </summary>
        public override bool IsPartOfContract
        {
            get { return IsSaved; }
        }

        /// <summary>
        /// Set once a partial export has cleared buffered samples, so the in-memory streams no
        /// longer hold the full recording. PackCustomData persists this flag.
        /// </summary>
        public bool IsMissingData { get; private set; }

        public void SetName(string name)
        {
            Name = name;
        }

        /// <summary>
        /// The stream is looked up under the array lock, then the sample is appended under the
        /// stream's own lock, so writers to different streams do not block each other. An
        /// out-of-range streamIndex throws from the array access.
        /// </summary>
        public void AddSample(IChannelData data, int streamIndex, TimeSpan timestamp)
        {
            List<RecordedSample> stream;
            lock (sampleStreams)
            {
                stream = sampleStreams[streamIndex];
            }
            
            var sample = new RecordedSample(data, timestamp);

            lock (stream)
            {
                stream.Add(sample);
            }

            // The threshold grows by 5 minutes per export already done. With 0 exports it is 5
            // minutes, so a Duration of 7 minutes triggers an export and the count becomes 1, and
            // the next export waits until Duration passes 10 minutes. Duration is read from its
            // backing field and is not changed here.
            if (duration.TotalMinutes > maximumNumberOfMinutes + (numberOfPartialExports * 5))
            {
                lock (sampleStreams)
                {
                    // Handle memory problems by clearing the queue and signal that we are missing data
                    foreach (var copyStream in sampleStreams)
                    {
                        List<RecordedSample> copy;
                        lock (copyStream)
                        {
                            // Copying before clearing gives the background export its own list
                            // while this stream keeps filling.
                            copy = copyStream.Select(sample1 => new RecordedSample(sample1.Data, sample1.Timestamp)).ToList();
                            copyStream.Clear();
                        }
                        // The task is not awaited, so the disk write runs on the thread pool while
                        // recording continues. Each copy is appended to that stream's "_Full.csv"
                        // file.
                        ExportPartialRecordedStreamToCsvAsync(copy, copyStream.Name);
                    }

                    IsMissingData = true;
                    numberOfPartialExports++;
                }
            }
        }

        /// <summary>
        /// Acts only after partial exports have happened, since otherwise every sample is still in
        /// memory. Checking and setting finalExportDone under the array lock means only the first
        /// stop event does the export.
        /// </summary>
        private void OnRecorderChannelStopped(object sender, EventArgs e)
        {
            if (IsMissingData)
            {
                lock (sampleStreams)
                {
                    if (finalExportDone)
                    {
                        return;
                    }
                    finalExportDone = true;

                    // Just export the stream one more time to make sure we dont miss anything
                    foreach (var copyStream in sampleStreams)
                    {
                        // Passes the live stream rather than a copy. The export locks that same
                        // list object, so it is serialized with AddSample appending to it.
                        ExportPartialRecordedStreamToCsvAsync(copyStream, copyStream.Name);
                    }
                }
            }
        }

        /// <summary>
        /// Returns false and a null sample when either index is past the end of its collection.
        /// </summary>
        public bool TryGetSample(out RecordedSample sample, int streamIndex, int sampleIndex)
        {
            sample = null;
            List<RecordedSample> stream;
            lock (sampleStreams)
            {
                if (streamIndex >= sampleStreams.Length)
                {
                    return false;
                }

                stream = sampleStreams[streamIndex];
            }

            lock (stream)
            {
                if (sampleIndex >= stream.Count)
                {
                    return false;
                }

                sample = stream[sampleIndex];
            }
            return true;
        }

        /// <summary>
        /// Selects samples whose timestamp lies in the closed range from lastPlaybackTime to
        /// playbackTime, so a sample exactly on a shared boundary is returned by both neighbouring
        /// calls. For example, with timestamps 100, 200 and 300 ms and a window of 200 to 300 ms,
        /// the result holds the last two. The ref list is replaced by a new list, and false is
        /// returned when the stream index is past the end or no sample falls in the window.
        /// </summary>
        public bool TryGetSamples(ref List<RecordedSample> samples, int streamIndex, TimeSpan playbackTime, TimeSpan lastPlaybackTime)
        {
            List<RecordedSample> stream;
            lock (sampleStreams)
            {
                if (streamIndex >= sampleStreams.Length)
                {
                    return false;
                }

                stream = sampleStreams[streamIndex];
            }

            lock (stream)
            {
                samples = stream.Where(s => s.Timestamp <= playbackTime && s.Timestamp >= lastPlaybackTime).ToList();

                if (samples.Count <= 0)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Unlike the Try methods, there is no bounds check, so an index past the end throws.
        /// </summary>
        public ChannelDataFormatDescriptor GetDataFomatDescriptor(int streamIndex)
        {
            lock (sampleStreams)
            {
                return sampleStreams[streamIndex].DataFormatDescriptor;
            }
        }

        /// <summary>
        /// Packs into memory first, then rewinds so that WriteCustomData reads the buffer from its
        /// start. IsSaved is set only after WriteCustomData returns, so an exception there leaves
        /// it unchanged.
        /// </summary>
        public void SaveRecording()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                PackCustomData(stream);
                stream.Position = 0;
                WriteCustomData(stream);
                IsSaved = true;
            }
        }

        /// <summary>
        /// Runs on the thread pool and returns the directory path, or null if no streams were ever
        /// set up. The directory is user\exports\&lt;Name&gt;\&lt;start time as a file name&gt;,
        /// resolved through the project, and each non-empty stream becomes &lt;stream name&gt;.csv,
        /// replacing any existing file. The array lock is held for the whole write, so AddSample's
        /// stream lookup waits until it finishes.
        /// </summary>
        public Task<string> ExportToCsvAsync()
        {
            return Task.Run<string>(() =>
                {
                    if (sampleStreams == null)
                    {
                        return null;
                    }

                    string dirName = "user\\exports\\" + Name + "\\" + StartTime.ToFileNameFriendlyString(true, true);

                    DirectoryInfo dir = Project.GetLocalDirectoryInfo(dirName);
                    if (!dir.Exists)
                    {
                        dir.Create();

                    }

                    lock (sampleStreams)
                    {
                        foreach (var stream in sampleStreams)
                        {
                            if (stream.Any())
                            {
                                string filename = stream.Name + ".csv";

                                using (var outputFile = dir.GetFile(filename).Create())
                                {
                                    StreamWriter streamWriter = new StreamWriter(outputFile);
                                    // The loop breaks after one sample, so the header is the fixed
                                    // time column followed by the first sample's column titles.
                                    foreach (var sample in stream)
                                    {
                                        streamWriter.Write("Time Offset (ms);");
                                        string title = sample.Data.ToCsvTitle();
                                        streamWriter.WriteLine(title);
                                        break;
                                    }
                                    foreach (var sample in stream)
                                    {
                                        // The timestamp is written in milliseconds with the
                                        // invariant culture, so the decimal separator is always a
                                        // period whatever the system locale, which keeps it
                                        // distinct from the ";" field separator.
                                        var sampleAsCsv = sample.Data.ToCsv(sample.Timestamp.TotalMilliseconds.ToString(CultureInfo.InvariantCulture));
                                        streamWriter.WriteLine(sampleAsCsv);
                                    }
                                    streamWriter.Flush();
                                }
                            }
                        }
                    }

                    return dir.FullName;
                });
        }

        /// <summary>
        /// Appends samples to &lt;name&gt;_Full.csv in the same export directory, creating the
        /// directory if needed. It returns null without touching the disk when the sequence is null
        /// or empty.
        /// </summary>
        private Task<string> ExportPartialRecordedStreamToCsvAsync(IEnumerable<RecordedSample> recordedSampleStream, string name)
        {
            return Task.Run<string>(() =>
                {
                    if (recordedSampleStream == null || !recordedSampleStream.Any())
                    {
                        return null;
                    }

                    string dirName = "user\\exports\\" + Name + "\\" + StartTime.ToFileNameFriendlyString(true, true);

                    DirectoryInfo dir = Project.GetLocalDirectoryInfo(dirName);
                    if (!dir.Exists)
                    {
                        dir.Create();
                    }

                    lock (recordedSampleStream)
                    {
                        var filename = name + "_Full.csv";
                        var file = dir.GetFile(filename);
                        // Checked before the FileStream opens, because Append mode creates the
                        // file. Only a new file gets the header line, so repeated partial exports
                        // extend one file that has a single header.
                        bool fileExists = file.Exists;
                        using (FileStream outputFile = new FileStream(file.FullName, FileMode.Append, FileAccess.Write))
                        {
                            StreamWriter streamWriter = new StreamWriter(outputFile);
                            if (!fileExists)
                            {
                                foreach (var sample in recordedSampleStream)
                                {
                                    streamWriter.Write("Time Offset (ms);");
                                    string title = sample.Data.ToCsvTitle();
                                    streamWriter.WriteLine(title);
                                    break;
                                }
                            }
                            foreach (var sample in recordedSampleStream)
                            {
                                var sampleAsCsv = sample.Data.ToCsv(sample.Timestamp.TotalMilliseconds.ToString(CultureInfo.InvariantCulture));
                                streamWriter.WriteLine(sampleAsCsv);
                            }
                            streamWriter.Flush();
                        }
                    }

                    return dir.FullName;
                });
        }


        protected override string GetCustomDataFileExtension()
        {
            return "dat";
        }

        protected override bool UnpackCustomData(Stream stream)
        {
            this.LogDebug("Started loading recorded data");
            try
            {
                BinaryReader reader = new BinaryReader(stream);

                // Reads the layout PackCustomData writes: two version bytes, start time as a
                // Windows file time, duration in seconds, the saved and missing-data flags, a
                // stream count, then for each stream its name, format descriptor, sample count and
                // samples.
                reader.ReadByte(); // Version High. Unused.
                reader.ReadByte(); // Version Low. Unused.
                DateTime startTime = DateTime.FromFileTime(reader.ReadInt64());
                TimeSpan duration = TimeSpan.FromSeconds(reader.ReadDouble());
                bool isSaved = reader.ReadBoolean();
                bool isMissingData = reader.ReadBoolean();

                // Despite its name, this count is the number of streams, matching
                // sampleStreams.Length on the write side.
                var numberOfSamples = reader.ReadInt32();

                var streams = new List<RecordedSampleStream>();

                for (int i = 0; i < numberOfSamples; i++)
                {
                    var sampleName = reader.ReadString();
                    // The format descriptor must be read before the samples, because
                    // RecordedSample.Deserialize decodes each sample with it.
                    var format = Serializer.DeserializeObject<ChannelDataFormatDescriptor>(stream);


                    var sampleStream = new RecordedSampleStream()
                    {
                        Name = sampleName,
                        DataFormatDescriptor = format
                    };

                    streams.Add(sampleStream);

                    // Despite its name, this count is the number of samples in the stream, written
                    // from sampleStream.Count.
                    var numberOfChannels = reader.ReadInt32();

                    while (numberOfChannels-- != 0)
                    {
                        var sample = RecordedSample.Deserialize(stream, format);
                        sampleStream.Add(sample);
                    }
                }

                // Fields and properties are assigned only after the whole file has been parsed, so
                // a read failure leaves the previous state in place and the method returns false
                // after logging.
                sampleStreams = streams.ToArray();

                StartTime = startTime;
                Duration = duration;
                IsSaved = isSaved;
                IsMissingData = isMissingData;
            }
            catch (Exception e)
            {
                this.LogError(e, "Failed to read recorded data from file.");
                return false;
            }

            this.LogDebug("Finished loading recorded data");
            return true;
        }

        protected override void PackCustomData(Stream stream)
        {
            // With no streams nothing is written, not even the version bytes, so the output stream
            // stays empty.
            if(sampleStreams == null)
            {
                return;
            }

            this.LogDebug("Started saving recorded data");
            // Holds the array lock so that AddSample's partial-export path, which takes the same
            // lock, cannot clear streams in the middle of the write.
            lock (sampleStreams)
            {
                BinaryWriter writer = new BinaryWriter(stream);
                writer.Write(Version.GetVersionHigh());
                writer.Write(Version.GetVersionLow());

                // File time and total seconds are turned back into values by FromFileTime and
                // FromSeconds in UnpackCustomData.
                writer.Write(StartTime.ToFileTime());
                writer.Write(Duration.TotalSeconds);
                writer.Write(isSaved);
                writer.Write(IsMissingData);

                writer.Write(sampleStreams.Length);

                foreach (var sampleStream in sampleStreams)
                {
                    writer.Write(sampleStream.Name);
                    Serializer.SerializeObject(sampleStream.DataFormatDescriptor, stream);

                    writer.Write(sampleStream.Count);

                    foreach (var sample in sampleStream)
                    {
                        sample.Serialize(stream);
                    }
                }
            }
            this.LogDebug("Finished saving recorded data");
        }


        /// <summary>
        /// The metadata content is created empty, and VirtualDeviceId is not set here.
        /// </summary>
        protected override MetadataContractContent GetTypedMetadataContractContent()
        {
            return new MetadataContractContent();
        }


        private void OnSavedStateChanged()
        {
            RaiseSavedStateChanged();
        }

        /// <summary>
        /// Resetting the count puts the partial-export threshold back to its base 5 minutes for a
        /// recording with a new start time.
        /// </summary>
        private void OnStartTimeChanged()
        {
            numberOfPartialExports = 0;
            RaiseStartTimeChanged();
        }

        private void OnDurationChanged()
        {
            RaiseDurationChanged();
        }


        private void RaiseSavedStateChanged()
        {
            SavedStateChanged.Raise(this);
        }

        private void RaiseStartTimeChanged()
        {
            StartTimeChanged.Raise(this);
        }

        private void RaiseDurationChanged()
        {
            DurationChanged.Raise(this);
        }


        public class MetadataContractContent
        {
            public string VirtualDeviceId { get; set; }
        }


        public class UserStateContractContent
        {
        }

        /// <summary>
        /// Registered with MEF as an IProjectItemFactory, and creates recording items for the
        /// "recording-item" type id at version "1.0".
        /// </summary>
        [Export(typeof (IProjectItemFactory))]
        public class Factory : ProjectItemFactoryBase<RecordingProjectItem>
        {
            public Factory() : base(RecordingProjectItem.ProjectItemTypeId, RecordingProjectItem.CurrentVersion)
            {
            }
        }
    }

}
