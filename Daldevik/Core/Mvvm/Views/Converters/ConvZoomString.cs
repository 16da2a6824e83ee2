/*
 * Formats a scale factor as a percentage label, rounding to two decimals before multiplying by
 * 100, so 1.504 shows as "Zoom Level: 150 %". Non-double input gives null.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;

namespace Daldevik.Core.Mvvm.Views.Converters
{
    class ConvZoomString : MarkupExtension, IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value is double)
				return $"Zoom Level: {Math.Round((double)value, 2) * 100d} %";
			return null;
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
