/*
 * Lists article number formats; AirBar and AirSensor are aliases sharing values 0 and 1.
 */
namespace Aldatro.Workbench.ProductionTools.Model
{
    public enum ArticleNumberFormat
    {
        AirBarFormat,

        AirSensorFormat,

        AirBar = AirBarFormat,

        AirSensor = AirSensorFormat,

        Composite,

        ProductName_SensorIdentifier,
    }
}
