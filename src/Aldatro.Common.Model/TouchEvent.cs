/*
 * Touch event kinds, numbered from zero in declaration order.
 */
namespace Aldatro.Common.Model
{
    public enum TouchEvent
    {
        Down,
        Move,
        Up,
        Invalid,
        Cancel,
        Error
    }
}
