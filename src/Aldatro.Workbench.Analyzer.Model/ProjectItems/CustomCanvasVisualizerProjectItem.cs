/*
 * Project item that hosts one plugin project item as a child and routes its virtual source's
 * channel data to it. Changing the plugin id triggers two callbacks. The changing callback raises
 * CustomCanvasPluginChanging and removes the current plugin child from the project. The changed
 * callback creates a child for the new id and raises CustomCanvasPluginChanged. Data and
 * format-descriptor callbacks are registered on the virtual channel component in OnReady, and each
 * call goes to whichever plugin child is found at that moment. The metadata contract saves the
 * source device, the channel and the plugin id.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;

using Aldatro.Common.Model;
using Aldatro.Common.Model.Enums;

using Aldatro.Workbench.Framework.Model;

namespace Aldatro.Workbench.Analyzer.Model.ProjectItems
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class CustomCanvasVisualizerProjectItem
        : VirtualChannelComponentProjectItemBase<IProjectItem, CustomCanvasVisualizerProjectItem.MetadataContractContent, CustomCanvasVisualizerProjectItem.UserStateContractContent, object>
    {
        #region ProjectItemFactory: Factory

        [Export(typeof(IProjectItemFactory))]
        public class Factory : ProjectItemFactoryBase<CustomCanvasVisualizerProjectItem>
        {
            public Factory()
                : base(CustomCanvasVisualizerProjectItem.ProjectItemTypeId, CustomCanvasVisualizerProjectItem.CurrentVersion)
            {
            }
        }

        #endregion


        public const string CurrentVersion = "1.0";
        public const string ProjectItemTypeId = "custom-canvas-visualizer-item";


        /// <summary>
        /// Passed to CreateProjectItem when a plugin child is created for the current selection.
        /// </summary>
        private string customCanvasPluginId;

        /// <summary>
        /// Sets visible canvas plugin <see cref="IProjectItem.Id" />
        /// </summary>
        public string CustomCanvasPluginId
        {
            get => this.customCanvasPluginId;
            // Private setter, so outside code changes the plugin only through
            // SelectCustomCanvasPlugin. The changing callback is passed first and the changed
            // callback second.
            private set => this.SetPropertyBackingField(
                ref this.customCanvasPluginId, value, this.OnCustomCanvasPluginIdChanging, this.OnCustomCanvasPluginIdChanged);
        }


        #region CustomCanvasPluginChanging

        public event EventHandler CustomCanvasPluginChanging;

        #endregion

        #region CustomCanvasPluginChanged

        public event EventHandler CustomCanvasPluginChanged;

        #endregion


        #region ICustomCanvasVisualizerProjectItem

        public void SelectCustomCanvasPlugin(string customCanvasPluginId)
        {
            this.CustomCanvasPluginId = customCanvasPluginId;
        }

        /// <summary>
        /// Returns the first child that implements the plugin interface, or null when there is
        /// none, for example when the selected id was null or empty.
        /// </summary>
        public ICustomCanvasPluginProjectItem GetCustomCanvasPlugin()
        {
            return this.Children.OfType<ICustomCanvasPluginProjectItem>().FirstOrDefault();
        }

        #endregion

        #region VirtualChannelComponentProjectItemBase Members

        protected override void OnReady()
        {
            base.OnReady();

            // After the base item is ready, this registers the item's own handlers as the channel
            // component's data and descriptor callbacks.
            this.VirtualChannelComponent.SetCallbacks(this.OnData, this.OnDataFormatDescriptorChanged);
        }

        protected override MetadataContractContent GetTypedMetadataContractContent()
        {
            return new MetadataContractContent
                       {
                           VirtualDeviceId = this.VirtualChannelComponent.VirtualSourceDeviceId,
                           VirtualChannelId = this.VirtualChannelComponent.VirtualSourceChannelId,
                           CustomCanvasPluginId = this.CustomCanvasPluginId,
                       };
        }

        /// <summary>
        /// Writes the backing field directly rather than the property, so loading raises neither
        /// plugin event and neither removes nor creates a plugin child.
        /// </summary>
        protected override void InitializeFromTypedContractContent(MetadataContractContent content)
        {
            base.InitializeFromTypedContractContent(content);

            this.VirtualChannelComponent.SelectVirtualSourceDevice(content.VirtualDeviceId);
            this.VirtualChannelComponent.SelectVirtualSourceChannel(content.VirtualChannelId);
            this.customCanvasPluginId = content.CustomCanvasPluginId;
        }

        #endregion

        #region API

        /// <summary>
        /// With no plugin child, the null-conditional call drops the data.
        /// </summary>
        private void OnData(IChannelData data)
        {
            this.GetCustomCanvasPlugin()?.NotifyData(data);
        }

        /// <summary>
        /// Reads the descriptor from the currently selected source channel at the moment of the
        /// call; it is not received as an argument.
        /// </summary>
        private void OnDataFormatDescriptorChanged()
        {
            this.GetCustomCanvasPlugin()?.NotifyDataFormatDescriptorChanged(this.VirtualChannelComponent.GetVirtualSourceChannel().DataFormatDescriptor);
        }

        /// <summary>
        /// Listeners are told before anything changes, while the old plugin still exists; then the
        /// old child is removed from the project by its id.
        /// </summary>
        private void OnCustomCanvasPluginIdChanging()
        {
            this.RaiseCustomCanvasPluginChanging();
            this.RemoveCurrentPlugin();
        }

        /// <summary>
        /// The new child is created before CustomCanvasPluginChanged is raised, so listeners can
        /// already reach it through GetCustomCanvasPlugin.
        /// </summary>
        private void OnCustomCanvasPluginIdChanged()
        {
            this.CreatePluginForCurrentPluginId();
            this.RaiseCustomCanvasPluginChanged();
        }

        private void RemoveCurrentPlugin()
        {
            ICustomCanvasPluginProjectItem plugin = this.GetCustomCanvasPlugin();
            if (plugin == null)
            {
                return;
            }

            this.Project.RemoveItem(plugin.Id);
        }

        /// <summary>
        /// A null or empty id leaves the item with no plugin child, and GetCustomCanvasPlugin then
        /// returns null.
        /// </summary>
        private void CreatePluginForCurrentPluginId()
        {
            if (string.IsNullOrEmpty(this.CustomCanvasPluginId))
            {
                return;
            }
            this.CreateProjectItem(this.CustomCanvasPluginId, "Plugin");
        }

        private void RaiseCustomCanvasPluginChanging()
        {
            this.CustomCanvasPluginChanging.Raise(this);
        }

        private void RaiseCustomCanvasPluginChanged()
        {
            this.CustomCanvasPluginChanged.Raise(this);
        }

        #endregion


        #region Contract Content

        public class MetadataContractContent
        {
            public string VirtualDeviceId { get; set; }
            public string VirtualChannelId { get; set; }
            public string CustomCanvasPluginId { get; set; }
        }

        public class UserStateContractContent
        {
        }

        #endregion
    }
}
