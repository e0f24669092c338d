/*
 * Stores named values as properties of one JSON object in a file, by default store.json under the
 * user's application-data folder. Every read and write reloads the file under a lock, and each
 * write rewrites the whole file. Values therefore persist at once, and concurrent calls on one
 * instance don't interleave.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;

using Newtonsoft.Json.Linq;

namespace Aldatro.Common.Storage
{
	/// <summary>
	/// Keeps named values in a JSON file in the user's application-data folder.
	/// </summary>
	[Export(typeof(IApplicationStoreServices))]
	public class ApplicationStoreServices : IApplicationStoreServices
	{
		#region Fields

		private readonly object accessLock = new object();
		private readonly string filePath;

		#endregion Fields

		#region Constructors

		public ApplicationStoreServices()
			: this(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Aldatro", "Workbench", "store.json"))
		{
		}

		public ApplicationStoreServices(string filePath)
		{
			this.filePath = filePath;
		}

		#endregion Constructors

		#region Methods

		public void SetValue<TValue>(string name, TValue value)
		{
			lock (accessLock)
			{
				var store = Load();
				// Null is stored as a JSON null, so the name stays present and TryGetValue still
				// finds it.
				store[name] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
				// Creates the folder on first write; it does nothing if the folder already exists.
				Directory.CreateDirectory(Path.GetDirectoryName(filePath));
				File.WriteAllText(filePath, store.ToString());
			}
		}

		public bool TryGetValue<TValue>(out TValue value, string name)
		{
			lock (accessLock)
			{
				JToken token;
				if (!Load().TryGetValue(name, out token))
				{
					value = default(TValue);
					return false;
				}
				// The conversion throws if the stored JSON does not fit TValue.
				value = token.ToObject<TValue>();
				return true;
			}
		}

		private JObject Load()
		{
			return File.Exists(filePath) ? JObject.Parse(File.ReadAllText(filePath)) : new JObject();
		}

		#endregion Methods
	}
}
