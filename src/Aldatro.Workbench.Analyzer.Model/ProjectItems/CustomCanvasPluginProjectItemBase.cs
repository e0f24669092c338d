using System;

using Aldatro.Common.Model;
using Aldatro.Common.Model.Channels;
using Aldatro.Workbench.Framework.Model;

namespace Aldatro.Workbench.Analyzer.Model.ProjectItems
{
    /// <summary>
    /// Abstract base class for all plugins that can be used as part of the <see cref="CustomCanvasVisualizerProjectItem"/>.
    /// </summary>
    public abstract class CustomCanvasPluginProjectItemBase : CustomCanvasPluginProjectItemBase<object, object, object>
    {
    }

    /// <summary>
    /// Abstract base class for all plugins that can be used as part of the <see cref="CustomCanvasVisualizerProjectItem"/>.
    /// </summary>
    /// <typeparam name="TMetadataContractContent">The type of the metadata contract content.</typeparam>
    /// <typeparam name="TUserStateContractContent">The type of the user state contract content.</typeparam>
    /// <typeparam name="TCustomDataContract">The type of the custom data contract.</typeparam>
    public abstract class CustomCanvasPluginProjectItemBase<TMetadataContractContent, TUserStateContractContent, TCustomDataContract> 
        : VirtualChannelComponentProjectItemBase<CustomCanvasVisualizerProjectItem, TMetadataContractContent, TUserStateContractContent, TCustomDataContract>, ICustomCanvasPluginProjectItem
        where TMetadataContractContent : class where TUserStateContractContent : class where TCustomDataContract : class
    {
        #region ICustomCanvasPluginProjectItem Members

        public override bool IsPrivate => true;

        #endregion

        #region Data

        /// <summary>
        /// Raised by the base OnData, with each data item wrapped in ChannelDataEventArgs.
        /// </summary>
        public event EventHandler<ChannelDataEventArgs<IChannelData>> Data;

        #endregion


        #region API

        /// <summary>
        /// Public entry point that forwards to the virtual hook. The base hook does nothing, so
        /// only overriding subclasses react.
        /// </summary>
        public void NotifyDataFormatDescriptorChanged(ChannelDataFormatDescriptor dataFormatDescriptor)
        {
            this.OnDataFormatDescriptorChanged(dataFormatDescriptor);
        }

        /// <summary>
        /// Goes through OnData so a subclass can filter or transform the data before Data is
        /// raised. An override that does not call base stops the event.
        /// </summary>
        public void NotifyData(IChannelData data)
        {
            this.OnData(data);
        }

        /// <summary>
        /// Called to notify that the <see cref="ChannelDataFormatDescriptor" /> of the channel has changed.
        /// </summary>
        /// <param name="dataFormatDescriptor">The new <see cref="ChannelDataFormatDescriptor" />.</param>
        protected virtual void OnDataFormatDescriptorChanged(ChannelDataFormatDescriptor dataFormatDescriptor)
        {
        }

        /// <summary>
        /// Calling base is what raises Data. Skipping it suppresses the event for this item.
        /// </summary>
        protected virtual void OnData(IChannelData data)
        {
            this.RaiseData(data);
        }

        private void RaiseData(IChannelData data)
        {
            this.Data.Raise(this, new ChannelDataEventArgs<IChannelData>(data));
        }

        #endregion
    }
}
