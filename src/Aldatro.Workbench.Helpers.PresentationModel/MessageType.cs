/*
 * The four message kinds the generator offers; DeviceConfiguration, value 0, is the initial
 * selection.
 */
namespace Aldatro.Workbench.Helpers.PresentationModel
{
    public enum MessageType
    {
        DeviceConfiguration = 0,
        Enable = 1,
        OperationMode = 2,
        Frequency = 3,
    }
}
