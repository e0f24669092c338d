/*
 * Abstraction over file and directory operations, so callers work through IFileSystemService
 * instead of the file system directly.
 */
using System.Collections.Generic;
using System.IO;

namespace Aldatro.Common.IO
{
	public interface IFileSystemService
	{
		#region Methods

		bool FileExists(string path);

		Stream OpenFile(string path, FileMode mode, FileAccess access, FileShare share);

		IEnumerable<string> GetFiles(string path);

		bool DirectoryExists(string path);

		IEnumerable<string> GetDirectories(string path);

		void CreateDirectory(string path);

		void DeleteDirectory(string path);

		void MoveDirectory(string oldPath, string newPath);

		#endregion Methods
	}
}
