/*
 * Holds the ZForceManager settings: which simulators to create and which transports to use. Its
 * nested Factory is exported to MEF under the module id "zforce-manager".
 */
using System.ComponentModel.Composition;
using Aldatro.Common.Configuration;

namespace Aldatro.Common.ZForce.Communication
{
	public class ZForceManagerConfiguration : ConfigurationModuleBase
	{
		public bool CoreSimulator { get; set; }
		public bool AirSimulator { get; set; }

		public bool SerialConnectionEnabled { get; set; }
		public bool HidConnectionEnabled { get; set; }
		public bool CanConnectionEnabled { get; set; }

		[Export(typeof(IConfigurationModuleFactory))]
		public class Factory : ConfigurationModuleFactoryBase<ZForceManagerConfiguration>
		{
			public override string ModuleId => "zforce-manager";
		}
	}
}
