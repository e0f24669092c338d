/*
 * Contract for objects that raise a Disposed event.
 */
using System;

namespace Aldatro.Common
{
    public interface IDisposedNotification
    {
		event EventHandler Disposed;
    }
}
