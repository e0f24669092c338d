/*
 * Read-only static workbench settings read through SettingsBase. Each getter passes only a default
 * value: null for the two tool lists and false for every flag.
 */
using System.Collections.Generic;
using Aldatro.Common.Settings;

namespace Aldatro.Workbench.Framework.Model
{
    public class WorkbenchSettings : SettingsBase
    {
        public static IEnumerable<string> AllowedTools
        {
            // Callers must handle null, which is this list's default.
            get { return GetList<string>(defaultValue: null); }
        }

        public static IEnumerable<string> AutoOpenedTools
        {
            // Also null by default, like AllowedTools.
            get { return GetList<string>(defaultValue: null); }
        }

        public static bool EnableDashboard
        {
            get { return GetValue(defaultValue: false); }
        }

        public static bool IsSuperUser
        {
            get { return GetValue(defaultValue: false); }
        }

        public static bool IsDeveloperMode
        {
            get { return GetValue(defaultValue: false); }
        }

        public static bool AutoOpenLatestWorkspace
        {
            get { return GetValue(defaultValue: false); }
        }
    }
}
