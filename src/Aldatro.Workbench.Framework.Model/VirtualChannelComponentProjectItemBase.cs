/*
 * Base for project items that read from a single virtual source channel through an imported
 * VirtualChannelComponent. IsChannelInCorrectMode reports whether the selected channel can supply
 * data. SetDeviceModeToChannelModeExclusive puts the source device's digitizer into the mode that
 * matches the channel's data type and enables its data stream. SetupVirtualSources selects the
 * source device and then the channel, both by id.
 */
using System;
using System.ComponentModel.Composition;
using Aldatro.Common.Model;
using Aldatro.Common.ZForce.Communication;
using Aldatro.Workbench.Framework.Model.Components;
using Aldatro.Workbench.Framework.Model.GadgetModel;

namespace Aldatro.Workbench.Framework.Model
{
    public abstract class VirtualChannelComponentProjectItemBase<TParent, TMetadataContractContent, TUserStateContractContent, TCustomDataContract> : ProjectItemBase<TParent, TMetadataContractContent, TUserStateContractContent, TCustomDataContract>, IVirtualChannelComponentProjectItem, IRenamableModel
        where TParent : class, IProjectItem
        where TMetadataContractContent : class
        where TUserStateContractContent : class
        where TCustomDataContract : class
    {
        [Import]
        VirtualChannelComponent virtualChannelComponent;

        public VirtualChannelComponent VirtualChannelComponent
        {
            get { return virtualChannelComponent; }
        }

        public bool IsChannelInCorrectMode
        {
            get
            {
                // A recorded channel counts as correct whether or not it is active. Any other
                // channel must be active. Having no channel selected at all also counts as
                // correct.
                if (VirtualChannelComponent.GetVirtualSourceChannel() is IRecordedVirtualChannel)
                    return true;
                else
                return VirtualChannelComponent.IsVirtualSourceChannelActive || VirtualChannelComponent.GetVirtualSourceChannel() == null;
            }
        }

        /// <summary>
        /// Returns without changes when the channel is already active, when no channel or data type
        /// is set, or when the source device is not an IVirtualZForceDevice. Only otherwise are the
        /// mode and the stream flag written.
        /// </summary>
        public void SetDeviceModeToChannelModeExclusive()
        {
            if (virtualChannelComponent.IsVirtualSourceChannelActive)
            {
                return;
            }

            var channel = virtualChannelComponent.GetVirtualSourceChannel();

            if (channel?.DataType == null)
            {
                return;
            }

            var sourceDevice = virtualChannelComponent.GetVirtualSourceDevice() as IVirtualZForceDevice;

            if (sourceDevice == null)
            {
                return;
            }

            var digitizer = sourceDevice.GetZForceDigitizer();

            // The mode is set before streaming is enabled. A data type outside the mapped cases
            // throws from ChannelDataTypeToMode before either write happens.
            digitizer.Mode = ChannelDataTypeToMode(channel.DataType.Value);
            digitizer.IsDataStreamEnabled = true;
        }

        public void SetName(string name)
        {
            Name = name;
        }

        public void SetupVirtualSources(string virtualDeviceId, string virtualChannelId)
        {
            VirtualChannelComponent.SelectVirtualSourceDevice(virtualDeviceId);
            VirtualChannelComponent.SelectVirtualSourceChannel(virtualChannelId);
        }

        /// <summary>
        /// Maps a channel data type to a digitizer mode. Both virtual types map to the same mode:
        /// VirtualCoordinates and VirtualImageMetadata each give VirtualPoints. Any other value
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        private static DigitizerMode ChannelDataTypeToMode(ChannelDataType channelDataType)
        {
            switch (channelDataType)
            {
                case ChannelDataType.ImageMetadata:
                    return DigitizerMode.PdSignals;

                case ChannelDataType.Coordinates:
                    return DigitizerMode.Detection;

                case ChannelDataType.VirtualCoordinates:
                    return DigitizerMode.VirtualPoints;

                case ChannelDataType.VirtualImageMetadata:
                    return DigitizerMode.VirtualPoints;

                default:
                    throw new ArgumentOutOfRangeException("channelDataType", channelDataType, null);
            }
        }
    }
}
