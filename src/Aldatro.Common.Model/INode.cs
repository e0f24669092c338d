using System;

namespace Aldatro.Common.Model
{
    /// <summary>
    /// Disposable tree node with an id, a name, a parent and a settable enabled flag.
    /// </summary>
    public interface INode : IDisposable
    {
        bool IsEnabled { get; set; }
        INode Parent { get; }
        string Id { get; }
        string Name { get; }
    }
}
