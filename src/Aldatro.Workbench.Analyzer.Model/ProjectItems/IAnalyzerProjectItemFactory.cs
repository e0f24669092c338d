/*
 * Extends the project item factory contract with the device types and channel data types each
 * factory lists as valid.
 */
using System.Collections.Generic;
using Aldatro.Common.Model;
using Aldatro.Common.Model.Enums;
using Aldatro.Workbench.Framework.Model;

namespace Aldatro.Workbench.Analyzer.Model.ProjectItems
{
    public interface IAnalyzerProjectItemFactory : IProjectItemFactory
    {
        IEnumerable<DeviceType> ValidForDevices { get; }
        IEnumerable<ChannelDataType> ValidForChannels { get; }
    }
}
