/*
 * Base for project items that consume several virtual source channels through an imported
 * VirtualChannelsComponent. IsChannelInCorrectMode requires every source channel to be recorded or
 * active. SetDeviceModeToChannelModeExclusive passes the data types of all channels to the source
 * device's digitizer in one ApplyModes call, then sets streaming on or off. SetupVirtualSources
 * selects the device and subscribes to a channel, both by id.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using Aldatro.Common.Logging;
using Aldatro.Common.Model;
using Aldatro.Common.ZForce.Communication;
using Aldatro.Workbench.Framework.Model.Components;
using Aldatro.Workbench.Framework.Model.GadgetModel;

namespace Aldatro.Workbench.Framework.Model
{
    public abstract class VirtualChannelsComponentProjectItemBase<TParent, TMetadataContractContent, TUserStateContractContent, TCustomDataContract> : ProjectItemBase<TParent, TMetadataContractContent, TUserStateContractContent, TCustomDataContract>, IVirtualChannelsComponentProjectItem, ILoggable
        where TParent : class, IProjectItem
        where TMetadataContractContent : class
        where TUserStateContractContent : class
        where TCustomDataContract : class
    {
        [Import]
        VirtualChannelsComponent virtualChannelsComponent;

        public VirtualChannelsComponent VirtualChannelsComponent
        {
            get { return virtualChannelsComponent; }
        }

        /// <summary>
        /// All returns true for an empty sequence, so having no channels counts as being in the
        /// correct mode.
        /// </summary>
        public bool IsChannelInCorrectMode
        {
            get
            {
                // if not all channels have been activated, then we return false,
                // but record channels are the exception which do not need a ZForce
                // device in order to be activated
                return VirtualChannelsComponent.GetVirtualSourceChannels().All(
                    channel => channel is IRecordedVirtualChannel || (channel != null && channel.IsActive)
                    );
            }
        }

        /// <summary>
        /// Being async void, the caller cannot await this or see its completion. Exceptions from
        /// ApplyModes or the stream flag are caught below and logged instead of reaching the
        /// caller.
        /// </summary>
        public async void SetDeviceModeToChannelModeExclusive(bool enable = true)
        {
            var sourceDevice = virtualChannelsComponent.GetVirtualSourceDevice() as IVirtualZForceDevice;
            // The digitizer must be the concrete ZForceDigitizer, because ApplyModes is called on
            // it. A missing device or a different digitizer type ends the call with no change.
            var digitizer = sourceDevice?.GetZForceDigitizer() as ZForceDigitizer;

            if (digitizer == null)
            {
                return;
            }

            var channels = virtualChannelsComponent.GetVirtualSourceChannels().ToList();

            if (!channels.Any())
            {
                return;
            }

            try
            {
                // Channels without a data type are skipped. For example, types [Coordinates, none]
                // apply only Coordinates. The stream flag is written only after ApplyModes
                // completes, so a failure there leaves it unchanged.
                await digitizer.ApplyModes(channels.Where(channel => channel.DataType.HasValue).Select(channel => channel.DataType.Value));
                digitizer.IsDataStreamEnabled = enable;
            }
            catch (Exception ex)
            {
                this.LogError(ex, "Failed to apply mode/enable");
            }
        }

        public void SetName(string name)
        {
            Name = name;
        }

        public void SetupVirtualSources(string virtualDeviceId, string virtualChannelId)
        {
            VirtualChannelsComponent.SelectVirtualSourceDevice(virtualDeviceId);
            VirtualChannelsComponent.SubscribeToVirtualChannel(virtualChannelId);
        }
    }
}
