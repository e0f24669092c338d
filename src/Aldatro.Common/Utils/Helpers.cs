using System;
using System.IO;
using System.Reflection;

namespace Aldatro.Common.Utils
{
	public static class PackUriHelper
	{
		#region Constructors

		/// <summary>
		/// Registers "pack" only if not already known, so new Uri accepts pack URIs. -1 means no
		/// default port.
		/// </summary>
		static PackUriHelper()
		{
			if (!UriParser.IsKnownScheme("pack"))
				UriParser.Register(new GenericUriParser(GenericUriParserOptions.GenericAuthority), "pack", -1);
		}

		#endregion Constructors

		#region Methods

		/// <summary>
		/// Creates the pack URI of a resource compiled into the given assembly.
		/// </summary>
		public static Uri CreateUri(string localPath, Assembly assembly)
		{
			return new Uri(string.Format("pack://application:,,,/{0};component/{1}", assembly.GetName().Name, localPath.TrimStart('/')), UriKind.Absolute);
		}

		#endregion Methods
	}

	public static class IndexedNameGenerator
	{
		#region Methods

		/// <summary>
		/// Finds the first accepted name: the plain name first when <paramref name="tryWithoutIndex"/> is set, then the indexed names from <paramref name="startIndex"/> on.
		/// </summary>
		public static string GenerateName(string nameFormat, string indexFormat, int startIndex, bool tryWithoutIndex, Func<string, bool> isAccepted)
		{
			if (tryWithoutIndex)
			{
				var name = string.Format(nameFormat, string.Empty);
				if (isAccepted(name))
					return name;
			}

			// Loops until a name is accepted. "Item{0}", " {0}" and start 2 try "Item" (if
			// allowed), then "Item 2", "Item 3"…
			for (var index = startIndex; ; index++)
			{
				var name = string.Format(nameFormat, string.Format(indexFormat, index));
				if (isAccepted(name))
					return name;
			}
		}

		#endregion Methods
	}

	public static class UniqueIdHelper
	{
		public static string GenerateUniqueId()
		{
			// 32 hex digits, without hyphens.
			return Guid.NewGuid().ToString("N");
		}
	}

	public static class PathHelper
	{
		/// <summary>
		/// Gives the path of <paramref name="toPath"/> relative to the folder of the file <paramref name="fromFilePath"/>.
		/// </summary>
		public static string GetPathRelativeTo(string fromFilePath, string toPath)
		{
			// From C:\a\b\f.txt to C:\a\c\g.txt gives ..\c\g.txt.
			return Path.GetRelativePath(Path.GetDirectoryName(fromFilePath), toPath);
		}
	}
}
