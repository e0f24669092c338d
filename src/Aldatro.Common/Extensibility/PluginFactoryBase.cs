/*
 * Base for plugin factories: a subclass supplies the instance, and CreatePlugin optionally runs a
 * caller's initializer on it before returning it.
 */
using System;

namespace Aldatro.Common.Extensibility
{
    public abstract class PluginFactoryBase<TPlugin> where TPlugin : class
    {
        protected TPlugin CreatePlugin(Action<TPlugin> initializePlugin = null)
        {
            var plugin = CreatePluginInstance();

            initializePlugin?.Invoke(plugin);

            return plugin;
        }

        protected abstract TPlugin CreatePluginInstance();
    }
}
