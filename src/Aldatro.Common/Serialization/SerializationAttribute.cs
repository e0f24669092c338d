using System;

namespace Aldatro.Common.Serialization
{
	/// <summary>
	/// Names the version and the identity of a type's binary serialization form.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public sealed class SerializationAttribute : Attribute
	{
		/// <summary>
		/// guid must parse as a Guid, or reading the attribute throws. version is "high.low", e.g.
		/// "2.1".
		/// </summary>
		public SerializationAttribute(string version, string guid)
		{
			Version = version;
			Guid = new Guid(guid);
		}

		#region Properties

		public string Version { get; }

		public Guid Guid { get; }

		#endregion Properties
	}
}
