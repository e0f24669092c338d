namespace Aldatro.Common.ZForce.Communication
{
    /// <summary>
    /// The protocol's device type numbers. They are not contiguous, and Io is 128.
    /// </summary>
    public enum ZForceDeviceType : int
    {
        Platform = 0,
        Core = 1,
        Air = 2,
        Blob = 3,
        Plus = 4,
        Radius = 5 ,
        Lighting = 6,
        Io = 128,
    }
}
