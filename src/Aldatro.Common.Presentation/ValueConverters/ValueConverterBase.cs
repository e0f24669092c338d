using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Aldatro.Common.Presentation.ValueConverters
{
	/// <summary>
	/// A one-way value converter from <typeparamref name="TIn"/> to <typeparamref name="TOut"/>.
	/// </summary>
	public abstract class ValueConverterBase<TIn, TOut> : IValueConverter
	{
		#region Methods

		public abstract TOut Convert(TIn value);

		object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return value is TIn ? Convert((TIn)value) : DependencyProperty.UnsetValue;
		}

		object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}

		#endregion Methods
	}

	public class BoolToVisibilityConverter : ValueConverterBase<bool, Visibility>
	{
		public override Visibility Convert(bool value)
		{
			return value ? Visibility.Visible : Visibility.Collapsed;
		}
	}
}
