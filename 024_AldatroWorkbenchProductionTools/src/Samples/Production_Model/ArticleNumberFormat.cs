namespace Aldatro.Workbench.ProductionTools.Model
{
    public enum ArticleNumberFormat
    {
        AirBarFormat,

        AirSensorFormat,
    }
}
