/*
 * Contract for a node in a storage hierarchy that may or may not exist yet, with a content stream
 * and named metadata values.
 */
using System.Collections.Generic;
using System.IO;

namespace Aldatro.Common.IO.Storage
{
	public interface IStorageNode
	{
		#region Properties

		string Name { get; }

		IStorageManager StorageManager { get; }

		StoragePath Path { get; }

		bool Exists { get; }

		IEnumerable<IStorageNode> Children { get; }

		#endregion Properties

		#region Methods

		/// <summary>
		/// Takes a suffix for the content name, which StorageNodeBase stores before creating the
		/// node.
		/// </summary>
		void Create(string contentNameSuffix);

		void Delete();

		void MoveTo(IStorageNode newParentNode);

		void Rename(string name);

		bool TryOpenStream(out Stream stream, FileMode mode, FileAccess access, FileShare share);

		void SetMetadata(string name, object value);

		bool TryGetMetadata<TValue>(out TValue value, string name);

		#endregion Methods
	}
}
