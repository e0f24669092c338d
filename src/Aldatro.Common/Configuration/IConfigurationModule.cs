/*
 * An Id-keyed configuration section that loads from JSON and resets to defaults.
 */
using Newtonsoft.Json.Linq;

namespace Aldatro.Common.Configuration
{
    public interface IConfigurationModule
    {
        string Id { get; }

        void LoadContent(JObject jContent);
        void Reset();
    }
}
