/*
 * Four test states in order: waiting, running, passed and failed.
 */
namespace Aldatro.Workbench.ProductionTools.Model
{
    public enum ProductionTestStatus
    {
        Waiting,

        Running,

        Passed,

        Failed,
    }
}
