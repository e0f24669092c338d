/*
 * Small extension methods placed in the namespaces of the types they extend, so they are in scope
 * wherever those namespaces are imported. They cover null-tolerant event raising, type checks and
 * reflection helpers, and searching and removing in collections. They also cover a median,
 * building a file path under a directory, and a dispose that ignores null and already-disposed
 * objects.
 */
using System.Collections.Generic;
using System.Linq;

namespace System
{
	public static class EventHandlerExtensions
	{
		#region Methods

		public static void Raise(this EventHandler handler, object sender)
		{
			// A null handler means there are no subscribers, so nothing happens.
			handler?.Invoke(sender, EventArgs.Empty);
		}

		public static void Raise<TEventArgs>(this EventHandler<TEventArgs> handler, object sender, TEventArgs args)
		{
			handler?.Invoke(sender, args);
		}

		#endregion Methods
	}

	public static class ObjectExtensions
	{
		#region Methods

		/// <summary>
		/// Runs the action when the object is of the given type.
		/// </summary>
		public static void As<T>(this object self, Action<T> action) where T : class
		{
			var value = self as T;
			if (value != null)
				action(value);
		}

		public static bool Is<T>(this Type self)
		{
			// True when self is T or derives from or implements it: typeof(string).Is<object>() is
			// true, while typeof(object).Is<string>() is false.
			return typeof(T).IsAssignableFrom(self);
		}

		public static IEnumerable<T> WhereNotNull<T>(this IEnumerable<T> self) where T : class
		{
			return self.Where(item => item != null);
		}

		public static string ToFileNameFriendlyString(this DateTime self, bool includeDate = true, bool includeTime = true, bool includeMilliseconds = true)
		{
			// With all flags set, the format is yyyy-MM-dd_HH-mm-ss-fff. The underscore appears
			// only when both date and time are included, and milliseconds only together with time.
			var format = (includeDate ? "yyyy-MM-dd" : "") + (includeDate && includeTime ? "_" : "") + (includeTime ? "HH-mm-ss" : "") + (includeTime && includeMilliseconds ? "-fff" : "");
			return self.ToString(format);
		}

		#endregion Methods
	}

	public static class TypeExtensions
	{
		#region Methods

		public static bool TryGetAttribute<TAttribute>(this Reflection.MemberInfo self, out TAttribute attribute, bool inherit = true) where TAttribute : Attribute
		{
			attribute = (TAttribute)Attribute.GetCustomAttribute(self, typeof(TAttribute), inherit);
			return attribute != null;
		}

		public static T CreateInstance<T>(this Type self, params object[] args)
		{
			// A null type gives default(T) instead of throwing; args select the matching
			// constructor.
			return self == null ? default(T) : (T)Activator.CreateInstance(self, args);
		}

		public static int GetInheritanceDepth(this Type self)
		{
			var depth = 0;
			// Counts base types up the chain: a class deriving directly from object gives 1, and
			// object itself gives 0.
			for (var type = self.BaseType; type != null; type = type.BaseType)
				depth++;
			return depth;
		}

		#endregion Methods
	}
}

namespace System.Collections.Generic
{
	public static class CollectionExtensions
	{
		#region Methods

		public static int IndexOf<T>(this IEnumerable<T> self, Func<T, bool> predicate)
		{
			var index = 0;
			foreach (var item in self)
			{
				if (predicate(item))
					return index;
				index++;
			}
			// Returns -1 when no item matches, which includes an empty sequence.
			return -1;
		}

		/// <summary>
		/// Removes the first item that matches, or every item when <paramref name="removeAll"/> is set.
		/// </summary>
		public static void Remove<T>(this IList<T> self, Func<T, bool> predicate, bool removeAll)
		{
			for (var i = 0; i < self.Count; i++)
			{
				if (!predicate(self[i]))
					continue;
				// The i-- steps back after a removal, so the item that moved into slot i is tested
				// next. For example, removing all 2s from [2,2,3] tests and removes both 2s.
				self.RemoveAt(i--);
				if (!removeAll)
					return;
			}
		}

		public static void AddRange<T>(this ICollection<T> self, IEnumerable<T> items)
		{
			// ToArray reads items completely before self changes, so a sequence that enumerates
			// self is not disturbed by the additions.
			foreach (var item in items.ToArray())
				self.Add(item);
		}

		/// <summary>
		/// The middle value, or the mean of the two middle values of an even count.
		/// </summary>
		public static double Median(this IEnumerable<double> self)
		{
			var sorted = self.OrderBy(v => v).ToArray();
			var middle = sorted.Length / 2;
			// For [1,3,2], sorting gives [1,2,3] and middle index 1 gives 2. For [1,2,3,4], it
			// averages 2 and 3 to 2.5. An empty sequence makes the index -1 and throws
			// IndexOutOfRangeException.
			return sorted.Length % 2 == 1 ? sorted[middle] : (sorted[middle - 1] + sorted[middle]) / 2;
		}

		#endregion Methods
	}
}

namespace System.IO
{
	public static class DirectoryInfoExtensions
	{
		public static FileInfo GetFile(this DirectoryInfo self, params string[] path)
		{
			// The path parts are combined first and then placed under the directory. An absolute
			// part makes Path.Combine drop everything before it.
			return new FileInfo(Path.Combine(self.FullName, Path.Combine(path)));
		}
	}
}

namespace Aldatro.Common
{
	using System;

	public static class DisposableExtensions
	{
		public static void SafeDispose(this IDisposable self)
		{
			// Null is ignored, and an ObjectDisposedException from Dispose is swallowed; any other
			// exception still propagates.
			if (self == null)
				return;
			try
			{
				self.Dispose();
			}
			catch (ObjectDisposedException)
			{
			}
		}
	}
}
