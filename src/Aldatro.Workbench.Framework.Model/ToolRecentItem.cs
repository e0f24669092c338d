/*
 * Plain data holder: caption, key, timestamp, URI and a JSON payload, with no behaviour of its
 * own.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Aldatro.Workbench.Framework.Model
{
    public class ToolRecentItem
    {
        public string Caption { get; set; }

        public string Key { get; set; }

        public DateTime Timestamp { get; set; }

        public string Uri { get; set; }

        public JObject Content { get; set; }
    }
}
