/*
 * Setter for the active flag that IChannel only exposes for reading.
 */
namespace Aldatro.Common.Model
{
    public interface IChannelInternalOperations
    {
        void SetIsActive(bool isActive);
    }
}
