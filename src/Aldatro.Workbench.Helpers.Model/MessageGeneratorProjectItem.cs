/*
 * Builds device messages as hex text for a workbench project item that MEF exports. Each Generate
 * method maps its caller-facing enum or option classes onto the matching
 * Aldatro.DeviceInterface.Message types and asks a HexGenerator for the bytes. It stores the bytes
 * in the shared data field and formats them with MessageFormatting according to CodeFormat. Every
 * successful call overwrites data with the latest message. A nested factory, exported as
 * IProjectItemFactory, passes the item type id and version to its base.
 */
using Aldatro.Common.Model;
using Aldatro.DeviceInterface.Api;
using Aldatro.DeviceInterface.Message;
using Aldatro.Workbench.Framework.Model;
using System.ComponentModel.Composition;
using Message = Aldatro.DeviceInterface.Message;

namespace Aldatro.Workbench.Helpers.Model
{
    /// <summary>
    /// NonShared gives each import its own item, so each item has its own HexGenerator, format flag
    /// and last message.
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.NonShared)]
    public class MessageGeneratorProjectItem : ProjectItemBase<IProjectItem>, IRenamableModel
    {
        /// <summary>
        /// Created once in the constructor and reused by every Generate call on this item.
        /// </summary>
        HexGenerator hexGen;
        public const string CurrentVersion = "1.0";
        public const string ProjectItemTypeId = "message-generator-project-item";
        /// <summary>
        /// Defaults to false, which gives space-separated output until CodeFormat is set.
        /// </summary>
        bool codeFormat;
        /// <summary>
        /// Holds the bytes of the most recent message; each Generate method sets it and then
        /// formats it in the same call.
        /// </summary>
        byte[] data;

        public MessageGeneratorProjectItem()
        {
            this.hexGen = new HexGenerator();
        }

        public bool CodeFormat
        {
            get { return codeFormat; }
            set { codeFormat = value; }
        }

        
        /// <summary>
        /// samples is passed to the generator unchanged, including when it is null.
        /// </summary>
        public string GenerateEnableMessage(EnableMessage enableMessage, int? samples)
        {
            switch (enableMessage)
            {
                case EnableMessage.Enable:
                    this.data = this.hexGen.GetEnableMessage(EnableOptions.Enable, samples);
                    break;
                case EnableMessage.Disable:
                    this.data = this.hexGen.GetEnableMessage(EnableOptions.Disable, samples);
                    break;
                case EnableMessage.Reset:
                    this.data = this.hexGen.GetEnableMessage(EnableOptions.Reset, samples);
                    break;
                // Reached only for a value outside the three named members, for example a cast
                // integer; the error text is returned instead of hex, and data keeps its previous
                // bytes.
                default:
                    return "Error: No Enable Message Selected";
            }

            return MessageFormatting.ToHexString(data, CodeFormat);
        }

        public enum EnableMessage
        {
            Enable,
            Disable,
            Reset
        }

        /// <summary>
        /// Every argument is optional, and each one left null is passed to the generator as null.
        /// </summary>
        public string GenerateDeviceConfigurationMessage(int? numberOfTrackedTouches = null,
            int? trackingMinDistanceMove = null, SubTouchActiveArea subTouchActiveArea = null,
            int? referenceSignalConfig = null, SizeRestriction sizeRestriction = null, DetectionMode? detectionMode = null,
            int? numberOfReportedTouches = null, HidDisplaySize hidDisplaySize = null)
        {
            // These stay null when the matching argument is null, so the generator receives null
            // for those options.
            Message.SubTouchActiveArea newArea = null;
            Message.SizeRestriction newSizeRestriction = null;
            Message.HidDisplaySize newHidDisplaySize = null;
            Message.DetectionMode? newDetectionMode = null;

            
            if (subTouchActiveArea != null)
            {
                // Each property is copied one by one into the message type, and null values are
                // kept as null.
                newArea = new Message.SubTouchActiveArea
                {
                    FlipXY = subTouchActiveArea?.FlipXY ?? null,
                    HighBoundX = subTouchActiveArea?.HighBoundX ?? null,
                    HighBoundY = subTouchActiveArea?.HighBoundY ?? null,
                    LowBoundX = subTouchActiveArea?.LowBoundX ?? null,
                    LowBoundY = subTouchActiveArea?.LowBoundY ?? null,
                    OffsetX = subTouchActiveArea?.OffsetX ?? null,
                    OffsetY = subTouchActiveArea?.OffsetY ?? null,
                    ReverseX = subTouchActiveArea?.ReverseX ?? null,
                    ReverseY = subTouchActiveArea?.ReverseY ?? null
                };
            }

            if (sizeRestriction != null)
            {
                newSizeRestriction = new Message.SizeRestriction
                {
                    MaxSize = sizeRestriction?.MaxSize ?? null,
                    MaxSizeEnabled = sizeRestriction?.MaxSizeEnabled ?? null,
                    MinSize = sizeRestriction?.MinSize ?? null,
                    MinSizeEnabled = sizeRestriction?.MinSizeEnabled ?? null
                };
            }

            if (hidDisplaySize != null)
            {
                newHidDisplaySize = new Message.HidDisplaySize
                {
                    X = hidDisplaySize?.X ?? null,
                    Y = hidDisplaySize?.Y ?? null
                };
            }

            if (detectionMode.HasValue)
            {
                // The mapping goes by member name, not by number, so it relies on both enums using
                // the same names; for example, Stylus becomes "Stylus" and maps to
                // Message.DetectionMode.Stylus. An undefined value such as a cast 5 prints as "5",
                // matches no case, and leaves newDetectionMode null.
                switch (detectionMode.ToString())
                {
                    case "Default":
                        newDetectionMode = Message.DetectionMode.Default;
                        break;
                    case "Finger":
                        newDetectionMode = Message.DetectionMode.Finger;
                        break;
                    case "Stylus":
                        newDetectionMode = Message.DetectionMode.Stylus;
                        break;
                    case "MergeTouches":
                        newDetectionMode = Message.DetectionMode.MergeTouches;
                        break;
                    case "InsensitiveFTIR":
                        newDetectionMode = Message.DetectionMode.InsensitiveFTIR;
                        break;
                }
            }
            this.data = this.hexGen.GetDeviceConfigurationMessage(numberOfTrackedTouches, trackingMinDistanceMove,
                newArea, referenceSignalConfig, newSizeRestriction, newDetectionMode, numberOfReportedTouches,
                newHidDisplaySize);

            return MessageFormatting.ToHexString(data, CodeFormat);
        }

        /// <summary>
        /// The numbers are not used when mapping to the message enum, because the switch above
        /// matches on names only.
        /// </summary>
        public enum DetectionMode
        {
            Default = 0,
            Finger = 1,
            Stylus = 2,
            MergeTouches = 32,
            InsensitiveFTIR = 64
        }

        public class HidDisplaySize
        {
            public int? X { get; set; }
            public int? Y { get; set; }
        }

        public class SubTouchActiveArea
        {
            public int? LowBoundX { get; set; }
            public int? LowBoundY { get; set; }
            public int? HighBoundX { get; set; }
            public int? HighBoundY { get; set; }
            public bool? ReverseX { get; set; }
            public bool? ReverseY { get; set; }
            public bool? FlipXY { get; set; }
            public int? OffsetX { get; set; }
            public int? OffsetY { get; set; }
        }

        public class SizeRestriction
        {
            public bool? MaxSizeEnabled { get; set; }
            public int? MaxSize { get; set; }
            public bool? MinSizeEnabled { get; set; }
            public int? MinSize { get; set; }
        }


        public string GenerateFrequencyMessage(int? finger = null, int? idle = null)
        {
            // The middle argument is always null, so only finger and idle come from the caller.
            this.data = hexGen.GetFrequencyMessage(finger, null, idle);
            return MessageFormatting.ToHexString(data, CodeFormat);
        }

        public string GenerateOperationModeMessage(OperationModes operationModes, bool enable)
        {
            // Each of the three modes maps to the OperationMode member with the same name, and
            // enable is passed on as it is.
            switch (operationModes)
            {
                case OperationModes.DetectionHid:
                    this.data = this.hexGen.GetOperationMode(OperationMode.DetectionHid, enable);
                    break;

                case OperationModes.Detection:
                    this.data = this.hexGen.GetOperationMode(OperationMode.Detection, enable);
                    break;
                case OperationModes.Signals:
                    this.data = this.hexGen.GetOperationMode(OperationMode.Signals, enable);
                    break;
                default:
                    // Returned for an undefined value, leaving data unchanged.
                    return "ERROR: no operation mode selected";
            }
            return MessageFormatting.ToHexString(this.data, CodeFormat);
        }

        public enum OperationModes
        {
            Detection,
            Signals,
            DetectionHid
        }

        public string GenerateResolutionMessage(int? x, int? y, int? z)
        {
            this.data = this.hexGen.GetResolutionMessage(x, y, z);
            // Reads the codeFormat field directly, which has the same value as the CodeFormat
            // property.
            return MessageFormatting.ToHexString(data, codeFormat);
        }

        public void SetName(string name)
        {
            // Writes the inherited Name directly.
            base.Name = name;
        }

		[Export(typeof(IProjectItemFactory))]
        public class Factory : ProjectItemFactoryBase<MessageGeneratorProjectItem>
		{
            public Factory()
                : base(MessageGeneratorProjectItem.ProjectItemTypeId, MessageGeneratorProjectItem.CurrentVersion)
            {
            }
		}
    }
}
