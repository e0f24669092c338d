/*
 * Application tags name a message's payload type, and each Context enum numbers the fields inside
 * one payload or one nested part of it, so a field's value is the tag of its context TLV. Several
 * enums follow the parameter order of a device setter, which makes a parameter's position its tag.
 */
namespace Aldatro.DeviceInterface.Serialization.Asn1 {

    // The tag numbers of the ASN.1 protocol, chosen here once; the serializer and the simulator both use them.
    // Every tag is below 31, so each identifier is one byte.

    internal enum ProtocolApplicationTag {
        /// <summary>
        /// Payload types 1 to 26, one per kind of payload; tag 0 is not used.
        /// </summary>
        DeviceInformation = 1,
        DeviceCount = 2,
        Enable = 3,
        OperationMode = 4,
        TouchFormat = 5,
        Resolution = 6,
        Frequency = 7,
        SignalsLayout = 8,
        AirSignals = 9,
        CoreSignals = 10,
        LedLevels = 11,
        Lighting = 12,
        StorageOperation = 13,
        DiagnosticsSettings = 14,
        DeviceConfiguration = 15,
        ErrorInformation = 16,
        ErrorLog = 17,
        ErrorThresholds = 18,
        OpenShort = 19,
        StatusNotification = 20,
        BootCompleteNotification = 21,
        TouchMode = 22,
        DoubleClickPrevention = 23,
        SnappingFilter = 24,
        I2CAddress = 25,
        Ack = 26
    }

    /// <summary>
    /// Fields of a notification: touches, gestures, air maximum and a time stamp.
    /// </summary>
    internal enum ProtocolNotificationContextTag {
        TouchNotifications = 0,
        GestureNotifications = 1,
        AirMaximum = 2,
        TimeStamp = 3
    }

    /// <summary>
    /// Same numbers as EnableOptions, so a cast between them keeps Disable at 0, Enable at 1 and
    /// Reset with SoftReset at 2.
    /// </summary>
    internal enum ProtocolEnableContextTag {
        Disable = 0,
        Enable = 1,
        SoftReset = 2
    }

    /// <summary>
    /// The counts a device count message gives: all devices, then per kind.
    /// </summary>
    internal enum ProtocolDeviceCountContextTag {
        NumDevices = 0,
        NumCoreDevices = 1,
        NumAirDevices = 2,
        NumPlusDevices = 3,
        NumLightingDevices = 4
    }

    internal enum ProtocolVectorContextTag {
        DataType = 0,
        Shape = 1,
        Data = 2,
        DataShape = 3,
        Data12bits = 4,
        Data16bits = 5
    }

    internal enum ProtocolCoreSignalsContextTag {
        Axis = 0
    }

    /// <summary>
    /// The only tag here is 1, not 0.
    /// </summary>
    internal enum ProtocolTouchFormatAttributesTag {
        Attributes = 1
    }

    /// <summary>
    /// In the order of the x, y and z arguments of SetResolutionAsync.
    /// </summary>
    internal enum ProtocolResolutionContextTag {
        ResX = 0,
        ResY = 1,
        ResZ = 2
    }

    /// <summary>
    /// Fields of a gesture: its status and id, its type, then origin, size and delta along x and y.
    /// </summary>
    internal enum ProtocolGestureContextTag {
        Status = 0,
        Id = 1,
        Type = 2,
        OriginX = 3,
        OriginY = 4,
        SizeX = 5,
        SizeY = 6,
        DeltaX = 7,
        DeltaY = 8
    }

    /// <summary>
    /// Tags 0 to 2 hold nested parts: StorageInformation at 2 holds its storage areas at tag 0 of
    /// the next enum but one, whose fields the enum after that numbers.
    /// </summary>
    internal enum ProtocolDeviceInformationContextTag {
        PlatformInformation = 0,
        DeviceInformation = 1,
        StorageInformation = 2,
        ProductMajorVersion = 3,
        ProductMinorVersion = 4,
        PhysicalWidth = 5,
        PhysicalHeight = 6,
        NumSignalAxes = 7,
        NumSignalsPerAxis = 8,
        NumLedsPerAxis = 9,
        NumPdsPerAxis = 10,
        LedPdPlacement = 11
    }

    /// <summary>
    /// Fields numbered inside the platform information, from versions to the build time and date.
    /// </summary>
    internal enum ProtocolPlatformInformationContextTag {
        PlatformMajorVersion = 0,
        PlatformMinorVersion = 1,
        ProtocolMajorVersion = 2,
        ProtocolMinorVersion = 3,
        FirmwareMajorVersion = 4,
        FirmwareMinorVersion = 5,
        HardwareIdentifier = 6,
        HardwareVersion = 7,
        AsicType = 8,
        NumberOfAsics = 9,
        McuUniqueIdentity = 10,
        ProjectReference = 11,
        PlatformReference = 12,
        BuildTime = 13,
        BuildDate = 14
    }

    internal enum ProtocolDeviceInformationContextStorageInformationTag {
        StorageArea = 0,
        MaxStorageReadSize = 1,
        MaxStorageWriteSize = 2
    }

    internal enum ProtocolDeviceInformationContextStorageInformationStorageAreaTag {
        AreaId = 0,
        Description = 1,
        AreaType = 2,
        AreaLocation = 3,
        AreaSize = 4,
        DeleteLevels = 5,
        AreaBlockSize = 6
    }

    /// <summary>
    /// In the order of the bitmask, state and globalIntensity arguments of SetLightingAsync.
    /// </summary>
    internal enum ProtocolLightingContextTag {
        Bitmask = 0,
        State = 1,
        GlobalIntensity = 2
    }

    /// <summary>
    /// Fields of a storage operation: which storage, what operation, offset, size, payload and
    /// result.
    /// </summary>
    internal enum ProtocolStorageOperation {
        StorageId = 0,
        OperationType = 1,
        Offset = 2,
        Size = 3,
        Payload = 4,
        StorageOperationResult = 5
    }

    /// <summary>
    /// In the order of the arguments of SetDiagnosticsSettingsAsync.
    /// </summary>
    internal enum ProtocolDiagnosticsSettings {
        FixedStrength = 0,
        ForceCalibration = 1,
        RawSignalFiltering = 2,
        CalibrationStorageArea = 3,
        SignalMaximum = 4
    }

    /// <summary>
    /// In the order of the arguments of SetDeviceConfigurationAsync; the parts at tags 2, 4 and 7
    /// number their own fields with the next three enums, and FloatingProtection at 8 holds Enabled
    /// at 0 and Time at 1, as DeviceSetData writes it.
    /// </summary>
    internal enum ProtocolDeviceConfigurationTag {
        NumberOfTrackedTouches = 0,
        TrackingMinDistanceMove = 1,
        SubTouchActiveArea = 2,
        ReferenceSignalConfig = 3,
        SizeRestriction = 4,
        DetectionMode = 5,
        NumberOfReportedTouches = 6,
        HidDisplaySize = 7,
        FloatingProtection = 8
    }

    /// <summary>
    /// Fields of the sub touch active area, tag 2 of the device configuration: bounds, reversal,
    /// flip and offsets.
    /// </summary>
    internal enum ProtocolSubSliceActiveArea {
        LowBoundX = 0,
        LowBoundY = 1,
        HighBoundX = 2,
        HighBoundY = 3,
        ReverseX = 4,
        ReverseY = 5,
        FlipXY = 6,
        OffsetX = 7,
        OffsetY = 8
    }

    /// <summary>
    /// Fields of the size restriction, tag 4 of the device configuration: each limit has an enabled
    /// flag before its size.
    /// </summary>
    internal enum ProtocolSizeRestriction {
        MaxSizeEnabled = 0,
        MaxSize = 1,
        MinSizeEnabled = 2,
        MinSize = 3
    }

    /// <summary>
    /// Fields of the HID display size, tag 7 of the device configuration.
    /// </summary>
    internal enum ProtocolHidDisplaySize {
        X = 0,
        Y = 1
    }

    /// <summary>
    /// Fields of a status notification: kinds of error and the severity flags.
    /// </summary>
    internal enum ProtocolStatusNotificationTag {
        HardwareError = 0,
        SingleAxisTouchError = 1,
        TouchesIgnored = 2,
        LowSignalError = 3,
        ErrorSeverityFault = 4,
        ErrorSeverityLog = 5
    }

    /// <summary>
    /// Fields of the open/short information, with per-ASIC entries at tag 0 and counts of open and
    /// short LEDs and PDs.
    /// </summary>
    internal enum ProtocolOpenShort {
        OpenShortAsicEntry = 0,
        TotalErrorCount = 1,
        AsicIndex = 2,
        LedsOpen = 3,
        LedsShort = 4,
        PdsOpen = 5,
        PdsShort = 6
    }
}
