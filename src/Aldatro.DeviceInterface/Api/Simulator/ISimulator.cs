using System;

namespace Aldatro.DeviceInterface.Api.Simulator
{
    /// <summary>
    /// A simulated gadget; it is listed as a gadget until it is disposed.
    /// </summary>
    public interface ISimulator : IDisposable
    {
        string Description { get; }
    }
}
