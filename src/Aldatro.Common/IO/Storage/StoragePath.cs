/*
 * Immutable slash-separated path: the constructor normalizes the text, Push and Pop build new
 * paths, and enumeration yields the non-empty segments. Implicit conversions let strings and paths
 * be used interchangeably.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Aldatro.Common.IO.Storage
{
	[DebuggerDisplay("{Value}")]
	public class StoragePath : IEnumerable<string>, ICloneable
	{
		#region Constants

		public const string Separator = "/";

		#endregion Constants

		#region Fields

		private readonly string value;

		#endregion Fields

		#region Constructors

		public StoragePath(string value)
		{
			// Backslashes become slashes, a doubled slash becomes one, and trailing slashes are
			// trimmed, so a\b\ becomes a/b; a leading slash is kept.
			this.value = value.
				Replace(@"\", Separator).
				Replace(@"//", Separator).
				TrimEnd(Separator.ToCharArray());
		}

		public StoragePath(IEnumerable<string> parts) : this(string.Join(Separator, parts))
		{
		}

		public StoragePath(params string[] parts) : this(parts.AsEnumerable())
		{
		}

		#endregion Constructors

		#region Properties

		public string Value => value;

		#endregion Properties

		#region Methods

		public static implicit operator string(StoragePath path)
		{
			return path.value;
		}

		public static implicit operator StoragePath(string path) => new StoragePath(path);

		/// <summary>
		/// Joins through the parts constructor: pushing c onto a/b gives a/b/c.
		/// </summary>
		public StoragePath Push(string part) => new StoragePath(value, part);

		public StoragePath Pop()
		{
			// Splits keeping empty parts and drops the last one: a/b/c gives a/b, and a
			// one-segment path gives an empty path.
			var parts = value.Split(Separator.ToCharArray()).ToArray();

			return new StoragePath(parts.Take(parts.Length - 1));
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public IEnumerator<string> GetEnumerator()
		{
			// Empty segments are skipped, so /a/b enumerates as a and b.
			return value
				.Split(Separator.ToCharArray(), StringSplitOptions.RemoveEmptyEntries)
				.AsEnumerable()
				.GetEnumerator();
		}

		public override string ToString()
		{
			return value;
		}

		public StoragePath Clone()
		{
			return new StoragePath(value);
		}

		object ICloneable.Clone()
		{
			return Clone();
		}

		#endregion Methods
	}
}
