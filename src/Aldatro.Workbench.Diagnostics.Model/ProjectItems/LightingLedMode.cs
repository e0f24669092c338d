/*
 * Names three lighting LED modes: RGB, monochrome and on/off.
 */
namespace Aldatro.Workbench.Diagnostics.Model.ProjectItems
{
    public enum LightingLedMode
    {
        Rgb,
        Monochrome,
        OnOff
    }
}
