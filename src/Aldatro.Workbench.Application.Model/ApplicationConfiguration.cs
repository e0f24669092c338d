/*
 * Defines a configuration module holding the application title, with a nested factory exported
 * through MEF that reports the module id "application"; resetting the module restores the default
 * title.
 */
using System;
using System.ComponentModel.Composition;

using Aldatro.Common;
using Aldatro.Common.Configuration;

namespace Aldatro.Workbench.Application.Model
{
    public class ApplicationConfiguration : ConfigurationModuleBase
    {
        [Export(typeof(IConfigurationModuleFactory))]
        public class Factory : ConfigurationModuleFactoryBase<ApplicationConfiguration>
        {

            public override string ModuleId { get { return "application"; } }
        }
        public String Title { get; set; }

        /// <summary>
        /// The base reset runs first, and the title default is assigned after it.
        /// </summary>
        protected override void OnReset()
        {
            base.OnReset();
            Title = "Aldatro Workbench";
        }
    }
}
