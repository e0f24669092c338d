/*
 * Gives derived settings classes read access to a settings.json in the program's base directory,
 * parsed once on first use. Each value is looked up under the name of the calling property, and
 * the default is used when the name is absent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

using Newtonsoft.Json.Linq;

namespace Aldatro.Common.Settings
{
	/// <summary>
	/// Static settings read from the settings.json beside the program, keyed by the name of the property that asks.
	/// </summary>
	public abstract class SettingsBase
	{
		#region Fields

		private static readonly Lazy<JObject> settings = new Lazy<JObject>(() =>
		{
			var path = Path.Combine(AppContext.BaseDirectory, "settings.json");
			// A missing file gives an empty object, so every setting takes its default; a
			// malformed file makes the first lookup throw.
			return File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
		});

		#endregion Fields

		#region Methods

		protected static T GetValue<T>(T defaultValue, [CallerMemberName] string name = null)
		{
			JToken token;
			return settings.Value.TryGetValue(name, out token) ? token.ToObject<T>() : defaultValue;
		}

		protected static IEnumerable<T> GetList<T>(IEnumerable<T> defaultValue, [CallerMemberName] string name = null)
		{
			JToken token;
			// The items of the token are converted one by one into a new array.
			return settings.Value.TryGetValue(name, out token) ? token.Values<JToken>().Select(t => t.ToObject<T>()).ToArray() : defaultValue;
		}

		#endregion Methods
	}
}
