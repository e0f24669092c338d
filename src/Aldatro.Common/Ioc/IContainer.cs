/*
 * Contract for registering values and resolving one or all exports of a type.
 */
using System.Collections.Generic;

namespace Aldatro.Common.Ioc
{
    public interface IContainer
    {
        void Register<TValue>(TValue value);
        TValue Resolve<TValue>();
        IEnumerable<TValue> ResolveAll<TValue>();
    }
}
