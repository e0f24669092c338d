/*
 * Typed wrappers around the JObject-based tool setting store, converting with Newtonsoft's
 * FromObject on write and ToObject on read.
 */
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json.Linq;

namespace Aldatro.Workbench.Framework.Model.Services
{
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public static class IToolConfigurationServicesExtensions
    {
        public static void AddSetting<TSettingData>(this IToolConfigurationServices self, string toolId, string settingName, TSettingData data)
        {
            // FromObject requires data that serializes to a JSON object; a primitive or an array
            // throws.
            self.AddSetting(toolId, settingName, JObject.FromObject(data));
        }

        public static bool TryGetSetting<TSettingData>(this IToolConfigurationServices self, out TSettingData data, string toolId, string settingName)
        {
            JObject jData;
            // When no setting exists, data is set to default(TSettingData) and false is returned.
            if (!self.TryGetSetting(out jData, toolId, settingName))
            {
                data = default(TSettingData);
                return false;
            }
            data = jData.ToObject<TSettingData>();
            return true;
        }
    }
}
