/*
 * Writes an ISerializable as a presence flag, an identity string and two version bytes, followed
 * by the object's own content. Reading maps the identity back to a type, creates it, and lets it
 * deserialize with the version it was written in. The identity map is built once, on the first
 * read, from the concrete ISerializable types in loaded assemblies whose names start with
 * "Aldatro.". Types in assemblies loaded after that are not found.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Aldatro.Common.Serialization
{
	/// <summary>
	/// Writes and reads an <see cref="ISerializable"/> in binary: its type's identity (the <see cref="SerializationAttribute"/>'s guid,
	/// else the type's full name) and version, as bytes of its "high.low" version string, then its content; the reader creates the type it names.
	/// </summary>
	public static class Serializer
	{
		private static readonly Lazy<Dictionary<string, Type>> typesByIdentity = new Lazy<Dictionary<string, Type>>(FindSerializableTypes);

		#region Methods

		public static void SerializeObject(ISerializable value, Stream targetStream)
		{
			var writer = new BinaryWriter(targetStream);
			// A false flag alone stands for null, and the reader returns null when it reads it.
			writer.Write(value != null);
			if (value == null)
			{
				return;
			}

			var attribute = value.GetType().GetCustomAttribute<SerializationAttribute>(false);
			// Types without the attribute are written as version 1.0.
			var version = attribute?.Version ?? "1.0";
			writer.Write(GetIdentity(value.GetType()));
			writer.Write(version.GetVersionHigh());
			writer.Write(version.GetVersionLow());
			value.Serialize(targetStream);
		}

		public static T DeserializeObject<T>(Stream sourceStream) where T : class, ISerializable
		{
			var reader = new BinaryReader(sourceStream);
			if (!reader.ReadBoolean())
			{
				return null;
			}

			// The identity is the string GetIdentity wrote: the guid's ToString form, or the full
			// type name.
			var identity = reader.ReadString();
			Type type;
			if (!typesByIdentity.Value.TryGetValue(identity, out type))
			{
				throw new InvalidDataException("No serializable type " + identity);
			}

			var versionHigh = reader.ReadByte();
			var versionLow = reader.ReadByte();
			// The true argument allows a non-public parameterless constructor; the cast throws if
			// the named type is not a T.
			var value = (T)Activator.CreateInstance(type, true);
			value.Deserialize(sourceStream, versionHigh, versionLow);
			return value;
		}

		#endregion Methods

		#region Private methods

		private static string GetIdentity(Type type)
		{
			var attribute = type.GetCustomAttribute<SerializationAttribute>(false);
			return attribute != null ? attribute.Guid.ToString() : type.FullName;
		}

		private static Dictionary<string, Type> FindSerializableTypes()
		{
			var types = new Dictionary<string, Type>();
			foreach (var type in AppDomain.CurrentDomain.GetAssemblies().Where(a => a.GetName().Name.StartsWith("Aldatro.")).SelectMany(LoadableTypes))
			{
				if (typeof(ISerializable).IsAssignableFrom(type) && !type.IsAbstract && !type.IsInterface)
				{
					// A later type with the same identity overwrites an earlier one.
					types[GetIdentity(type)] = type;
				}
			}

			return types;
		}

		private static IEnumerable<Type> LoadableTypes(Assembly assembly)
		{
			try
			{
				return assembly.GetTypes();
			}
			catch (ReflectionTypeLoadException e)
			{
				// An assembly whose types don't all load still contributes the types that did
				// load.
				return e.Types.Where(t => t != null);
			}
		}

		#endregion Private methods
	}
}
