/*
 * Contract for a factory that announces its module Id and creates that module.
 */
namespace Aldatro.Common.Configuration
{
    public interface IConfigurationModuleFactory
    {
        string ModuleId { get; }

        IConfigurationModule CreateModule();
    }
}
