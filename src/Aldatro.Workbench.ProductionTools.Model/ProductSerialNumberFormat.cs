/*
 * Enumerates two serial number formats, with the values 0 and 1.
 */
namespace Aldatro.Workbench.ProductionTools.Model
{
    public enum ProductSerialNumberFormat
    {
        Lannovia,

        Jallavel,
    }
}
