/*
 * Ignores its input, parameter and culture and always returns a black brush; ConvertBack throws
 * NotImplementedException.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace Daldevik.Core.Mvvm.Views.Converters
{
	class ConvGroupHeaderValue : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return Brushes.Black;
		}
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
