/*
 * Plugin factory that obtains each plugin instance from the IContainer that MEF injects.
 */
using System.ComponentModel.Composition;

using Aldatro.Common.Ioc;

namespace Aldatro.Common.Extensibility
{
    public class ComposingPluginFactoryBase<TPlugin> : PluginFactoryBase<TPlugin> where TPlugin : class
    {
        /// <summary>
        /// Filled by MEF composition; CreatePluginInstance needs this factory to be composed first.
        /// </summary>
        [Import]
        private IContainer container;

        protected IContainer Container => container;

        protected override TPlugin CreatePluginInstance()
        {
            return container.Resolve<TPlugin>();
        }
    }
}
