using System;
using System.Windows;
using System.Windows.Media;

using Aldatro.Common.PresentationModel.ViewServices;

namespace Aldatro.Common.Presentation
{
	/// <summary>
	/// Hands the view services of a view (the element or an ancestor that implements them) to its view model.
	/// </summary>
	public static class ViewServices
	{
		#region Fields

		public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.RegisterAttached(
			"IsEnabled", typeof(bool), typeof(ViewServices), new PropertyMetadata(false, OnIsEnabledChanged));

		#endregion Fields

		#region Methods

		public static bool GetIsEnabled(DependencyObject element)
		{
			return (bool)element.GetValue(IsEnabledProperty);
		}

		public static void SetIsEnabled(DependencyObject element, bool value)
		{
			element.SetValue(IsEnabledProperty, value);
		}

		/// <summary>
		/// Finds the nearest element, from this one up, that implements <typeparamref name="T"/>; the main window where none does.
		/// </summary>
		public static T Find<T>(this DependencyObject element) where T : class
		{
			for (var current = element; current != null; current = (current is Visual ? VisualTreeHelper.GetParent(current) : null) ?? LogicalTreeHelper.GetParent(current))
			{
				if (current is T)
					return (T)(object)current;
			}
			return System.Windows.Application.Current?.MainWindow as T;
		}

		private static void OnIsEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var element = d as FrameworkElement;
			if (element == null)
				return;

			element.DataContextChanged -= OnDataContextChanged;
			if ((bool)e.NewValue)
				element.DataContextChanged += OnDataContextChanged;
			Attach(element, element.DataContext, (bool)e.NewValue);
		}

		private static void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			Attach((FrameworkElement)sender, e.OldValue, false);
			Attach((FrameworkElement)sender, e.NewValue, true);
		}

		private static void Attach(FrameworkElement element, object dataContext, bool attach)
		{
			var target = dataContext as IViewServicesTarget;
			if (target == null)
				return;

			var oldProvider = target.ViewServicesProvider;
			target.ViewServicesProvider = attach ? new ElementViewServicesProvider(element) : null;
			oldProvider.SafeDispose();
		}

		#endregion Methods

		#region Nested Types

		private sealed class ElementViewServicesProvider : IViewServicesProvider
		{
			private readonly FrameworkElement element;

			public ElementViewServicesProvider(FrameworkElement element)
			{
				this.element = element;
				element.Loaded += OnLoaded;
				element.Unloaded += OnUnloaded;
			}

			public event EventHandler ViewServicesAvailable;

			public event EventHandler ViewServicesUnavailable;

			public bool IsViewServicesAvailable
			{
				get { return element.IsLoaded; }
			}

			public TViewServices GetViewServices<TViewServices>() where TViewServices : class
			{
				return Find<TViewServices>(element);
			}

			public void Dispose()
			{
				element.Loaded -= OnLoaded;
				element.Unloaded -= OnUnloaded;
			}

			private void OnLoaded(object sender, RoutedEventArgs e)
			{
				ViewServicesAvailable.Raise(this);
			}

			private void OnUnloaded(object sender, RoutedEventArgs e)
			{
				ViewServicesUnavailable.Raise(this);
			}
		}

		#endregion Nested Types
	}
}
