/*
 * Base for configuration modules that fill their own properties from a JSON section and return to
 * defaults through an overridable reset hook.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Aldatro.Common.IO.Json;

namespace Aldatro.Common.Configuration
{
    public abstract class ConfigurationModuleBase : IConfigurationModule
    {
        /// <summary>
        /// Ignored by JSON, so a loaded section never overwrites the Id the factory assigned.
        /// </summary>
        [JsonIgnore]
        public string Id { get; internal set; }

        public void LoadContent(JObject jContent)
        {
            JsonHelper.Populate(jContent.ToString(), this);

            OnLoadContent(jContent);
        }

        public void Reset()
        {
            OnReset();
        }

        protected virtual void OnReset()
        {
            // Do nothing in base implementation.
        }

        private void OnLoadContent(JObject jContent)
        {
            // Do nothing.
        }
    }
}
