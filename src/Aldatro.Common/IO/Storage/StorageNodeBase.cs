/*
 * Base for storage nodes that implements creation, content streams and JSON metadata on top of a
 * few abstract operations. Subclasses supply existence, children, moves, renames and the actual
 * opening of a stream by path. Content goes to CreateContentPath, by default the node's own path,
 * and each metadata value goes to its own path from CreateMetadataPath.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Aldatro.Common.IO.Json;

namespace Aldatro.Common.IO.Storage
{
	public abstract class StorageNodeBase : IStorageNode
	{
		#region Fields

		private readonly IStorageManager storageManager;

		#endregion Fields

		#region Constructors

		protected StorageNodeBase(IStorageManager storageManager, StoragePath path)
		{
			this.storageManager = storageManager;

			Path = path;
		}

		#endregion Constructors

		#region Properties

		public abstract bool Exists { get; }

		/// <summary>
		/// The last non-empty segment of the path, for example c for a/b/c.
		/// </summary>
		public virtual string Name => Path.Last();

		public IStorageManager StorageManager => storageManager;

		public StoragePath Path { get; protected set; }

		protected string ContentNameSuffix { get; set; }

		#endregion Properties

		#region Methods

		public void Create(string contentNameSuffix)
		{
			// Creating an existing node throws; the suffix is stored first, so the subclass Create
			// and later content paths can read it.
			if (Exists)
			{
				throw new Exception("Node already exists");
			}

			ContentNameSuffix = contentNameSuffix;

			Create();
		}

		public abstract void Delete();

		public abstract IEnumerable<IStorageNode> Children { get; }

		public abstract void MoveTo(IStorageNode newParentNode);

		public abstract void Rename(string name);

		public bool TryOpenStream(out Stream stream, FileMode mode, FileAccess access, FileShare share)
		{
			return TryOpenStream(out stream, CreateContentPath(), mode, access, share);
		}

		public void SetMetadata(string name, object value)
		{
			// FileMode.Create overwrites any previous value; a stream that cannot be opened throws
			// instead of returning false.
			using (var stream = OpenStream(CreateMetadataPath(name), FileMode.Create, FileAccess.Write, FileShare.None))
			{
				JsonHelper.Serialize(value, stream);
			}
		}

		public bool TryGetMetadata<TValue>(out TValue value, string name)
		{
			var path = CreateMetadataPath(name);
			Stream stream;

			// A missing or unopenable metadata stream yields false and the type's default; JSON
			// errors after the stream opens still throw.
			if (!TryOpenStream(out stream, path, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				value = default(TValue);

				return false;
			}

			using (stream)
			{
				JsonHelper.Deserialize(out value, stream);
			}

			return true;
		}

		protected abstract void Create();

		protected virtual StoragePath CreateContentPath()
		{
			return Path;
		}

		protected virtual StoragePath CreateMetadataPath(string metadataName)
		{
			// The base version uses the metadata name alone as the path, through the implicit
			// string conversion.
			return metadataName;
		}

		private Stream OpenStream(StoragePath path, FileMode mode, FileAccess access, FileShare share)
		{
			Stream stream;

			if (TryOpenStream(out stream, path, mode, access, share))
			{
				return stream;
			}

			throw new Exception(string.Format("Could not open stream for: {0}", path));
		}

		protected abstract bool TryOpenStream(out Stream stream, StoragePath path, FileMode mode, FileAccess access, FileShare share);

		#endregion Methods
	}
}
