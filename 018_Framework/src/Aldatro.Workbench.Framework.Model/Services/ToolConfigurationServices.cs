namespace Aldatro.Workbench.Framework.Model.Services
{
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using Aldatro.Common.Storage;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Keeps each tool's recent items and settings in the application store.
    /// </summary>
    [Export(typeof(IToolConfigurationServices))]
    public class ToolConfigurationServices : IToolConfigurationServices
    {
        [Import]
        private IApplicationStoreServices applicationStoreServices;

        public void AddRecentItem(string toolId, ToolRecentItem recentItem)
        {
            var recentItems = this.GetRecentItems(toolId)
                .Where(r => r.Key != recentItem.Key) // Remove items with the same key if already exists
                .Take(9) // Only keep a maximum of 10
                .ToList();

            recentItems.Insert(0, recentItem);

            this.applicationStoreServices.SetValue("tool-recent-items-" + toolId, recentItems.ToArray());
        }

        public IEnumerable<ToolRecentItem> GetRecentItems(string toolId)
        {
            if (!this.applicationStoreServices.TryGetValue(out ToolRecentItem[] recentItems, "tool-recent-items-" + toolId))
            {
                return Enumerable.Empty<ToolRecentItem>();
            }

            return recentItems;
        }

        public void AddSetting(string toolId, string settingName, JObject jData)
        {
            var settings = this.GetSettings(toolId);
            settings[settingName] = jData;
            this.applicationStoreServices.SetValue("tool-settings-" + toolId, settings);
        }

        public void RemoveSetting(string toolId, string settingName)
        {
            var settings = this.GetSettings(toolId);
            if (settings.Remove(settingName))
            {
                this.applicationStoreServices.SetValue("tool-settings-" + toolId, settings);
            }
        }

        public bool TryGetSetting(out JObject jData, string toolId, string settingName)
        {
            jData = this.GetSettings(toolId)[settingName] as JObject;
            return jData != null;
        }

        private JObject GetSettings(string toolId)
        {
            return this.applicationStoreServices.TryGetValue(out JObject settings, "tool-settings-" + toolId) && settings != null ? settings : new JObject();
        }
    }
}
