/*
 * Builds a dotted gadget.device.channel name by walking the Device and Gadget parents.
 */
namespace Aldatro.Common.Model
{
    public static class IChannelExtensions
    {
        public static string GetDisplayName(this IChannel channel)
        {
            return channel.Device.Gadget.Name + "." + channel.Device.Name + "." + channel.Name;
        }
    }
}
