/*
 * Turns a brush or a hex string into a Color, falling back to gray for null or any other type.
 * ConvertBack wraps a Color in a SolidColorBrush and returns null for anything else. ProvideValue
 * returns the converter itself, so it can be written inline in XAML as a markup extension.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;

namespace Daldevik.Utility.Mvvm.Views.Converters
{
    public class ConvColorToBrush : MarkupExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Color color = Colors.Gray;
            if (value != null)
            {
                if (value is SolidColorBrush)
                    color = (value as SolidColorBrush).Color;
                else if (value is string)
                    color = Extensions.ColorEx.FromHexMedia(value.ToString());
            }
            return color;

        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is Color)
                return new SolidColorBrush((Color)value);
            return null;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
