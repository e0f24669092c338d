/*
 * streaming channels produce periodic payloads for the simulator. The base class holds the enabled
 * flag and the sampling period, and throttles GenerateData so that a subclass's
 * GenerateMessageData runs only when the channel is enabled and enough simulation time has passed.
 * Otherwise GenerateData returns null. Each subclass fixes the payload type it produces: a
 * constant touch, a random tap gesture, random air signals, random core signals, or LED levels
 * that can be pinned to one value.
 */
using System;
using Aldatro.DeviceInterface.Api.Device;
using Aldatro.DeviceInterface.Api.Payloads;
using Aldatro.DeviceInterface.Message;
using TouchEvent = Aldatro.Common.Model.TouchEvent;

namespace Aldatro.DeviceInterface.Simulator
{
    internal abstract class StreamingChannel
    {
        /// <summary>
        /// false until set, so a new channel produces nothing
        /// </summary>
        private bool enabled;
        private readonly int periodMs;
        /// <summary>
        /// starts at 0, so the first sample needs a simulation time of at least one period
        /// </summary>
        private long lastSampleMs;

        protected StreamingChannel(int periodMs)
        {
            this.periodMs = periodMs;
        }

        public bool Enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }

        public int PeriodMs
        {
            get { return periodMs; }
        }

        public abstract PayloadType MessagePayloadType { get; }

        public object GenerateData(long simulationTime)
        {
            // e.g. with a 50 ms period and last sample at 0, time 30 gives null and time 50
            // samples. The next sample is then due at 100, measured from the actual sample time
            // rather than a fixed schedule.
            if (!Enabled || simulationTime - lastSampleMs < periodMs)
                return null;

            lastSampleMs = simulationTime;
            return GenerateMessageData();
        }

        protected abstract object GenerateMessageData();
    }
    class DetectionChannel : StreamingChannel
    {
        public DetectionChannel(int periodMs) : base(periodMs)
        {
        }

        public override PayloadType MessagePayloadType
        {
            get
            {
                return PayloadType.TouchNotifications;
            }
        }

        protected override object GenerateMessageData()
        {
            // the same single down touch at (200, 200) every time
            var data=new TouchData
            {
                Touches = new[] {
                    new Touch
                    {
                        Event = TouchEvent.Down, 
                        Id = 0, 
                        X = 200,
                        Y = 200,
                        SizeX = 20, 
                        SizeY = 20
                    }
                }
            };

            return data;
        }
    }
    class GestureChannel : StreamingChannel
    {
        private readonly Random random = new Random();

        public GestureChannel(int periodMs) : base(periodMs)
        {
        }

        public override PayloadType MessagePayloadType
        {
            get
            {
                return PayloadType.GestureNotifications;
            }
        }

        protected override object GenerateMessageData()
        {
            var data = new GesturesData
            {
                Gestures = new[] {
                    new Gesture
                    {
                        Status = GestureStatus.Detection, 
                        Id = 0, 
                        Type = GestureType.Tap,
                        OriginX = random.Next(1,200), 
                        OriginY = random.Next(1,200),
                        SizeX = 20, 
                        SizeY = 20
                    }
                }
            };

            return data;
        }
    }
    class AirSignalChannel : StreamingChannel
    {
        /// <summary>
        /// static, so all air channels draw from one generator
        /// </summary>
        private static readonly Random random=new Random();

        public AirSignalChannel(int periodMs) : base(periodMs)
        {
        }

        public override PayloadType MessagePayloadType
        {
            get { return PayloadType.AirSignals; }
        }

        protected override object GenerateMessageData()
        {
            Vector data=new Vector
            {
                DataType = VectorDataType.uint16,
                Shape=new []{110},
                Data=new ushort[110]
            };
            for (int i = 0; i < data.Data.Length; ++i)
            {
                // each of the 110 values is in 0..299
                data.Data[i] = (ushort) random.Next(300);
            }

            return data;
        }
    }
    class SignalChannel : StreamingChannel
    {
        private static readonly Random random=new Random();

        public SignalChannel(int periodMs) : base(periodMs)
        {
        }

        public override PayloadType MessagePayloadType
        {
            get { return PayloadType.CoreSignals; }
        }

        protected override object GenerateMessageData()
        {
            var data = new RawData {Axes = new CoreSignalAxis[8]};
            for (int i = 0; i < 8; ++i)
            {
                data.Axes[i] = new CoreSignalAxis(8, new ushort[8]);
                for (int j = 0; j < 8; ++j)
                {
                    // each of the 8 by 8 values is in 100..129
                    data.Axes[i].Data[j] = (ushort)(100 + random.Next(30));
                }
            }

            return new CoreSignalsData{RawData = data};
        }
    }

    /// <summary>
    /// reuses the core signal shape but reports LED levels instead, with its own generator
    /// </summary>
    class LedLevelChannel : SignalChannel
    {
        private static readonly Random random=new Random();

        public LedLevelChannel(int periodMs) : base(periodMs)
        {
        }

        // the level of every LED while the diagnostics settings fix it; else each LED adjusts its own
        public int? FixedStrength { get; set; }

        public override PayloadType MessagePayloadType
        {
            get { return PayloadType.LedLevels; }
        }

        protected override object GenerateMessageData()
        {
            var data = new RawData { Axes = new CoreSignalAxis[8] };
            for (int i = 0; i < 8; ++i)
            {
                data.Axes[i] = new CoreSignalAxis(8, new ushort[8]);
                for (int j = 0; j < 8; ++j)
                {
                    // ?? binds looser than +, so a set FixedStrength is used as is and otherwise
                    // each value is 100 plus 0..29, e.g. FixedStrength 40 gives 40 everywhere
                    data.Axes[i].Data[j] = (ushort)(FixedStrength ?? 100 + random.Next(30));
                }
            }

            return new LedLevelsData { RawData = data };
        }
    }
}
