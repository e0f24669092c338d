/*
 * One signals axis exposing its samples as a covariant TSample array.
 */
namespace Aldatro.Common.Model
{
    public interface ISignalsAxis<out TSample>
    {
        TSample[] Samples { get; }
    }
}
