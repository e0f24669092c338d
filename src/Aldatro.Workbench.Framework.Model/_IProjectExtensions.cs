/*
 * Helpers that resolve paths relative to the directory of the project file and look up project
 * nodes by id.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;

namespace Aldatro.Workbench.Framework.Model
{
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public static class _IProjectExtensions
    {
        public static string MakeLocalPath(this IProject self, string relativePath)
        {
            // Path.Combine returns relativePath unchanged when it is rooted, so an absolute path
            // ignores the project directory.
            return Path.Combine(self.FileInfo.Directory.FullName, relativePath);
        }

        public static FileInfo GetLocalFileInfo(this IProject self, string relativePath)
        {
            return new FileInfo(self.MakeLocalPath(relativePath));
        }

        public static DirectoryInfo GetLocalDirectoryInfo(this IProject self, string relativePath)
        {
            return new DirectoryInfo(self.MakeLocalPath(relativePath));
        }

        /// <summary>
        /// The project's own id is checked first, then item ids using ordinal, case-sensitive
        /// comparison; returns null if neither matches.
        /// </summary>
        public static IProjectNode GetNodeById(this IProject self, string id)
        {
            if (string.Equals(id, self.Id))
                return self;
            return self.Items.FirstOrDefault(i => string.Equals(i.Id, id));
        }
    }
}
