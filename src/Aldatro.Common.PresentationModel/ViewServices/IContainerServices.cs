using Aldatro.Common.Ioc;

// ReSharper disable once CheckNamespace
namespace Aldatro.Common.PresentationModel.ViewServices
{
    /// <summary>
    /// Exposes the container to view-side code.
    /// </summary>
    public interface IContainerServices
    {
        IContainer Container { get; }
    }
}
