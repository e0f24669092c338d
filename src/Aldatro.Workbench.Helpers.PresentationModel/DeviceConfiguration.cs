/*
 * Holds the inputs for a device configuration message as flat nullable properties. Most of them
 * forward into three model objects, a SubTouchActiveArea, a SizeRestriction and a HidDisplaySize,
 * instead of having fields of their own. Each setter calls NotifyPropertyChanged, and the section
 * view model subscribes to this object's PropertyChanged to rebuild its message text. Before the
 * parts go to the generator, NullCheck replaces any sub-object whose members are all unset with
 * null. The flat setters recreate a removed sub-object on the next write.
 */
using Aldatro.Common.PresentationModel;
using Aldatro.Workbench.Helpers.Model;
using static Aldatro.Workbench.Helpers.Model.MessageGeneratorProjectItem;
using System;
using System.Collections.Generic;
using System.Linq;


namespace Aldatro.Workbench.Helpers.PresentationModel
{
    /// <summary>
    /// Derives from Data, the type held by the section view model's Data property, so an instance
    /// can be swapped in as the current message input.
    /// </summary>
    public class DeviceConfiguration : Data
    {
        /// <summary>
        /// Backing fields for the settings stored directly on this object rather than in a
        /// sub-object; each starts as null and is passed to the generator as is.
        /// </summary>
        private int? numberOfTrackedTouches;
        private int? referenceSignalConfig;
        private DetectionMode? detectionMode;
        private int? numberOfReportedTouches;
        private int? trackingMinDistanceMove;

        /// <summary>
        /// Starts with three empty sub-objects: SubTouchActiveArea is set through its property
        /// setter, and the other two are assigned to their backing fields.
        /// </summary>
        public DeviceConfiguration()
        {
            SubTouchActiveArea = new SubTouchActiveArea();
            sizeRestriction = new SizeRestriction();
            hidDisplaySize = new HidDisplaySize();
        }

        #region Properties

        /// <summary>
        /// Reads return null while the area is absent, for example after NullCheck removed it. A
        /// write to a removed area builds a fresh SubTouchActiveArea through the SubTouchActiveArea
        /// property, so NotifyPropertyChanged runs once there and once below. The eight other area
        /// properties follow the same pattern.
        /// </summary>
        public int? LowBoundX
        {
            get { return SubTouchActiveArea?.LowBoundX; }
            set 
            {
                if (SubTouchActiveArea == null) { 
                    // Example: after NullCheck nulled the area, LowBoundX = 10 creates an area
                    // whose only set member is LowBoundX. SubTouchActiveAreaIsNull then returns
                    // false, so the next NullCheck keeps it.
                    SubTouchActiveArea = new SubTouchActiveArea
                    {
                        LowBoundX = value
                    };
                }
                else
                {
                    SubTouchActiveArea.LowBoundX= value;
                }
                NotifyPropertyChanged();
            }
        }

        public int? LowBoundY
        {
            get{ return SubTouchActiveArea?.LowBoundY; }
            set 
            {
                if (SubTouchActiveArea == null)
                {
                    SubTouchActiveArea = new SubTouchActiveArea
                    {
                        LowBoundY = value
                    };
                }
                else
                {
                    SubTouchActiveArea.LowBoundY = value;
                }
                NotifyPropertyChanged(); 
            }
        }

        public int? HighBoundX
        {
            get { return SubTouchActiveArea?.HighBoundX; }
            set 
            {
                if (SubTouchActiveArea == null)
                {
                    SubTouchActiveArea = new SubTouchActiveArea
                    {
                        HighBoundX = value
                    };
                }
                else
                {
                    SubTouchActiveArea.HighBoundX = value;
                }
                NotifyPropertyChanged(); 
            }
        }

        public int? HighBoundY
        {
            get { return SubTouchActiveArea?.HighBoundY; }
            set 
            {
                if (SubTouchActiveArea == null)
                {
                    SubTouchActiveArea = new SubTouchActiveArea
                    {
                        HighBoundY = value
                    };
                }
                else
                {
                    SubTouchActiveArea.HighBoundY = value;
                }
                NotifyPropertyChanged(); 
            }
        }

        /// <summary>
        /// A bool?, like ReverseY and FlipXY: false counts as set for SubTouchActiveAreaIsNull, and
        /// only null counts as unset.
        /// </summary>
        public bool? ReverseX
        {
            get { return SubTouchActiveArea?.ReverseX; }
            set 
            {
                if (SubTouchActiveArea == null)
                {
                    SubTouchActiveArea = new SubTouchActiveArea
                    {
                        ReverseX = value
                    };
                }
                else
                {
                    SubTouchActiveArea.ReverseX = value;
                }
                NotifyPropertyChanged(); 
            }
        }

        public bool? ReverseY
        {
            get { return SubTouchActiveArea?.ReverseY; }
            set 
            {
                if (SubTouchActiveArea == null)
                {
                    SubTouchActiveArea = new SubTouchActiveArea
                    {
                        ReverseY = value
                    };
                }
                else
                {
                    SubTouchActiveArea.ReverseY = value;
                }
                NotifyPropertyChanged(); 
            }
        }

        public bool? FlipXY { 
            get { return SubTouchActiveArea?.FlipXY; }
            set 
            {
                if (SubTouchActiveArea == null)
                {
                    SubTouchActiveArea = new SubTouchActiveArea
                    {
                        FlipXY = value
                    };
                }
                else
                {
                    SubTouchActiveArea.FlipXY = value;
                }
                NotifyPropertyChanged(); 
            }
        }

        /// <summary>
        /// Writing null here does not remove the area by itself; the area is dropped only when
        /// NullCheck later finds all nine members unset.
        /// </summary>
        public int? OffsetX { 
            get{ return SubTouchActiveArea?.OffsetX; }
            set 
            {
                if (SubTouchActiveArea == null)
                {
                    SubTouchActiveArea = new SubTouchActiveArea
                    {
                        OffsetX = value
                    };
                }
                else
                {
                    SubTouchActiveArea.OffsetX = value;
                }
                NotifyPropertyChanged(); 
            }
        }

        public int? OffsetY {
            get { return SubTouchActiveArea?.OffsetY; }
            set 
            {
                if (SubTouchActiveArea == null)
                {
                    SubTouchActiveArea = new SubTouchActiveArea
                    {
                        OffsetY = value
                    };
                }
                else
                {
                    SubTouchActiveArea.OffsetY = value;
                }
                NotifyPropertyChanged(); 
            }       
        }

        /// <summary>
        /// Stored on this object and passed to the generator unchanged; NullCheck does not touch
        /// it.
        /// </summary>
        public int? NumberOfTrackedTouches
        {
            get { return numberOfTrackedTouches; }
            set 
            { 
                numberOfTrackedTouches = value;
                NotifyPropertyChanged(); 
            }
        }

        public int? ReferenceSignalConfig
        {
            get { return referenceSignalConfig; }
            set
            {
                referenceSignalConfig = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// The four size properties go through the sizeRestriction backing field, unlike the area
        /// properties. Recreating a removed SizeRestriction therefore calls NotifyPropertyChanged
        /// only once, from this setter.
        /// </summary>
        public bool? MaxSizeEnabled
        {
            get { return sizeRestriction?.MaxSizeEnabled; }
            set 
            {
                if(sizeRestriction == null)
                {
                    sizeRestriction = new SizeRestriction
                    {
                        MaxSizeEnabled = value
                    };
                }
                else
                {
                    sizeRestriction.MaxSizeEnabled = value;
                }
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// SizeRestrictionIsNull treats the restriction as set if this or any of the other three
        /// size members has a value.
        /// </summary>
        public int? MaxSize
        {
            get { return sizeRestriction?.MaxSize; }
            set 
            {
                if (sizeRestriction == null)
                {
                    sizeRestriction =  new SizeRestriction
                    {
                        MaxSize = value
                    };
                }
                else
                {
                    sizeRestriction.MaxSize = value;
                }
                NotifyPropertyChanged();
            }
        }

        public bool? MinSizeEnabled
        {
            get { return sizeRestriction?.MinSizeEnabled; }
            set 
            {
                if (sizeRestriction == null)
                {
                    sizeRestriction = new SizeRestriction
                    {
                        MinSizeEnabled = value
                    };
                }
                else
                {
                    sizeRestriction.MinSizeEnabled = value;
                }
                NotifyPropertyChanged();
            }
        }

        public int? MinSize
        {
            get { return sizeRestriction?.MinSize; }
            set 
            {
                if (sizeRestriction == null)
                {
                    sizeRestriction = new SizeRestriction
                    {
                        MinSize = value
                    };
                }
                else
                {
                    sizeRestriction.MinSize = value;
                }
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Null until a mode is chosen, and passed to the generator as null in that case.
        /// </summary>
        public DetectionMode? DetectionMode
        {
            get { return detectionMode; }
            set 
            { 
                detectionMode = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Builds a new list of every DetectionMode value on each read, in the order Enum.GetValues
        /// returns them, which is sorted by underlying value.
        /// </summary>
        public List<DetectionMode> SelectedDetectionMode => Enum.GetValues(typeof(DetectionMode)).Cast<DetectionMode>().ToList();

        public int? NumberOfReportedTouches
        {
            get { return numberOfReportedTouches; }
            set 
            { 
                numberOfReportedTouches = value;
                NotifyPropertyChanged();
            }
            
        }

        /// <summary>
        /// Like the area properties, this writes through the HidDisplaySize property, so recreating
        /// a display size calls NotifyPropertyChanged twice.
        /// </summary>
        public int? DisplaySizeX
        {
            get { return HidDisplaySize?.X; }
            set
            {
                if (HidDisplaySize == null)
                {
                    HidDisplaySize = new HidDisplaySize
                    {
                        X = value
                    };
                }
                else
                {
                    HidDisplaySize.X = value;
                }
                NotifyPropertyChanged();
            }
        }

        public int? DisplaySizeY
        {
            get { return HidDisplaySize?.Y; }
            set {
                if (HidDisplaySize == null)
                {
                    HidDisplaySize = new HidDisplaySize
                    {
                        Y = value
                    };
                }
                else
                {
                    HidDisplaySize.Y = value;
                }
                NotifyPropertyChanged();
            }
        }

        public int? TrackingMinDistanceMove
        {
            get { return trackingMinDistanceMove; }
            set 
            { 
                trackingMinDistanceMove = value;
                NotifyPropertyChanged();
            }
        }
        #endregion
 

        /// <summary>
        /// Replaces each sub-object whose members are all unset with null, so the generator
        /// receives null rather than an empty object; the section view model calls it before every
        /// device configuration message. It writes the backing fields directly, so
        /// NotifyPropertyChanged is not called. That matters because this runs inside the update
        /// driven by this object's own change notifications, and a notifying write would start
        /// another update.
        /// </summary>
        public void NullCheck()
        {
            if (SubTouchActiveAreaIsNull())
            {
                subTouchActiveArea = null;
            }
            if (SizeRestrictionIsNull())
            {
                sizeRestriction = null;
            }
            if (HidDisplaySizeIsNull())
            {
                hidDisplaySize = null;
            }
        }

        /// <summary>
        /// True when the area is null or all nine of its nullable members lack a value; the nested
        /// ifs act as one chain of ANDs. Example: an area whose only set member is ReverseY = false
        /// returns false, because false is still a value.
        /// </summary>
        private bool SubTouchActiveAreaIsNull()
        {
            if (SubTouchActiveArea == null) { return true; }
            if (!SubTouchActiveArea.HighBoundX.HasValue)
            {
                if (!SubTouchActiveArea.HighBoundY.HasValue)
                {
                    if (!SubTouchActiveArea.LowBoundX.HasValue)
                    {
                        if (!SubTouchActiveArea.LowBoundY.HasValue)
                        {
                            if (!SubTouchActiveArea.OffsetX.HasValue)
                            {
                                if (!SubTouchActiveArea.OffsetY.HasValue)
                                {
                                    if (!SubTouchActiveArea.ReverseX.HasValue)
                                    {
                                        if (!SubTouchActiveArea.ReverseY.HasValue)
                                        {
                                            if (!SubTouchActiveArea.FlipXY.HasValue)
                                            {
                                                return true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Same test over the four size members, read through the SizeRestriction property.
        /// Example: MaxSizeEnabled = false with the other three null returns false, so the
        /// restriction is kept.
        /// </summary>
        private bool SizeRestrictionIsNull()
        {
            if (SizeRestriction == null) { return true; }
            if (!SizeRestriction.MaxSize.HasValue)
            {
                if (!SizeRestriction.MaxSizeEnabled.HasValue)
                {
                    if (!SizeRestriction.MinSize.HasValue)
                    {
                        if (!SizeRestriction.MinSizeEnabled.HasValue)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        #region Property
        /// <summary>
        /// Backing fields for the three sub-objects. The public properties below notify on
        /// replacement, while NullCheck and the size setters write these fields without notifying.
        /// </summary>
        private SubTouchActiveArea subTouchActiveArea;
        public SubTouchActiveArea SubTouchActiveArea
        {
            get
            {
                return subTouchActiveArea;
            }
            set
            {
                subTouchActiveArea = value;
                NotifyPropertyChanged();
            }
        }

        private SizeRestriction sizeRestriction;
        public SizeRestriction SizeRestriction
        {
            get
            {
                return sizeRestriction;
            }
            set
            {
                sizeRestriction = value;
                NotifyPropertyChanged();
            }
        }

        private HidDisplaySize hidDisplaySize;
        public HidDisplaySize HidDisplaySize
        {
            get
            {
                return hidDisplaySize;
            }
            set
            {
                hidDisplaySize = value;
                NotifyPropertyChanged();
            }
        }
        #endregion

        /// <summary>
        /// True when the display size is null or neither X nor Y has a value; one set axis, such as
        /// X = 800 with Y null, keeps it.
        /// </summary>
        private bool HidDisplaySizeIsNull()
        {
            if  (HidDisplaySize == null)  return true;
            if (!HidDisplaySize.X.HasValue)
            {
                if (!HidDisplaySize.Y.HasValue)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
