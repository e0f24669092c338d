/*
 * Enumerates three touch directions, the last being Unknown, with values 0 to 2.
 */
namespace Aldatro.Workbench.ProductionTools.Model
{
    public enum AirSensorProductionTestTouchDirection
    {
        Increasing,

        Decreasing,

        Unknown,
    }
}
