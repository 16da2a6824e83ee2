/*
 * Shows an element only for a positive count: a boxed int above zero gives Visible, while zero or
 * a negative value gives Collapsed. It is its own MarkupExtension and returns itself from
 * ProvideValue, so XAML can create it inline; ConvertBack throws.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;

namespace Daldevik.Core.Mvvm.Views.Converters
{
	class ConvImgButtonVisibility : MarkupExtension, IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Null or non-int input collapses the button.
			if (value == null) return Visibility.Collapsed;
			if (!(value is int)) return Visibility.Collapsed;
			return (int)value > 0 ? Visibility.Visible : Visibility.Collapsed;
		}
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
		public override object ProvideValue(IServiceProvider serviceProvider)
		{
			return this;
		}
	}
}
