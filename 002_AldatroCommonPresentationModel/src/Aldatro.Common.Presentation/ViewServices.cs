using System.Windows;
using System.Windows.Media;

namespace Aldatro.Common.Presentation
{
	public static class ViewServices
	{
		/// <summary>
		/// Finds the nearest element, from <paramref name="element"/> up through its parents, that offers <typeparamref name="TViewServices"/>; null when none does.
		/// </summary>
		public static TViewServices Find<TViewServices>(this DependencyObject element) where TViewServices : class
		{
			for (var current = element; current != null; current = (current is Visual ? VisualTreeHelper.GetParent(current) : null) ?? LogicalTreeHelper.GetParent(current))
			{
				var services = current as TViewServices;
				if (services != null)
					return services;
			}
			return null;
		}
	}
}
