namespace Aldatro.Workbench.Framework.Model.Services
{
    using System.Collections.Generic;

    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Provides services for tool specific settings.
    /// </summary>
    /// <remarks>
    /// There is no dedicated setting services, but this will have to suffice when notifying user.
    /// </remarks>
    public interface IToolConfigurationServices
    {
        /// <summary>
        /// Adds a recent item.
        /// </summary>
        /// <param name="toolId">
        /// The tool id.
        /// </param>
        /// <param name="recentItem">
        /// The recent item.
        /// </param>
        void AddRecentItem(string toolId, ToolRecentItem recentItem);

        /// <summary>
        /// Gets recent items for a tool.
        /// </summary>
        /// <param name="toolId">
        /// The tool id.
        /// </param>
        /// <returns>
        /// The <see cref="IEnumerable{RecentItem}"/>.
        /// </returns>
        IEnumerable<ToolRecentItem> GetRecentItems(string toolId);

        /// <summary>
        /// Adds a tool specific setting.
        /// </summary>
        /// <param name="toolId">
        /// The tool id.
        /// </param>
        /// <param name="settingName">
        /// The setting name.
        /// </param>
        /// <param name="jData">
        /// The setting data.
        /// </param>
        void AddSetting(string toolId, string settingName, JObject jData);

        /// <summary>
        /// Removes a tool specific setting.
        /// </summary>
        /// <param name="toolId">
        /// The tool id.
        /// </param>
        /// <param name="settingName">
        /// The setting name.
        /// </param>
        void RemoveSetting(string toolId, string settingName);

        /// <summary>
        /// Tries to get a tool specific setting.
        /// </summary>
        /// <param name="jData">
        /// The setting data.
        /// </param>
        /// <param name="toolId">
        /// The tool id.
        /// </param>
        /// <param name="settingName">
        /// The setting name.
        /// </param>
        /// <returns>
        /// True if successful, otherwise false.
        /// </returns>
        bool TryGetSetting(out JObject jData, string toolId, string settingName);
    }
}
