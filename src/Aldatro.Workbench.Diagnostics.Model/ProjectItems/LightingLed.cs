/*
 * Immutable description of one LED: its device index, its x and y place in the drawn layout and
 * its color mode, all set once by the constructor.
 */
namespace Aldatro.Workbench.Diagnostics.Model.ProjectItems
{
    public class LightingLed
    {
        public LightingLed(int index, double x, double y, LightingLedMode mode)
        {
            Index = index;
            X = x;
            Y = y;
            Mode = mode;
        }

        public int Index { get; }
        public double X { get; }
        public double Y { get; }
        public LightingLedMode Mode { get; }
    }
}
