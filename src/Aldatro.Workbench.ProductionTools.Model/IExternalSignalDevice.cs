/*
 * Contract for setting or clearing the Start, Passed and Failed channels, each returning bool.
 */
namespace Aldatro.Workbench.ProductionTools.Model
{
    public interface IExternalSignalDevice
    {
        bool SetChannelState(ExternalSignalChannel channel, bool state);
        bool ClearAllChannelStates();
    }
}
