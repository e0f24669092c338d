namespace Aldatro.DeviceInterface.Api.Payloads {

    // The device's numbers for a storage area and its operations; the program names no other value.

    public enum StorageType {
    }

    public enum StorageLocation {
    }

    /// <summary>
    /// Any other number read from a storage operation result is kept as the cast integer.
    /// </summary>
    public enum StorageOperationStatusCode {
        Success = 0
    }
}
