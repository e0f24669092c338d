/*
 * Gives an object's text form for reading; level defaults to zero.
 */
namespace Aldatro.DeviceInterface.Serialization
{
    public interface IPrettyFormattable
    {
        string ToPrettyFormat(int level = 0);
    }
}
