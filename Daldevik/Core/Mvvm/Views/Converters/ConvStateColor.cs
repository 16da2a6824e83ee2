/*
 * Maps a status to one of three results chosen by the converter parameter. The status may come as
 * a StatusEnum, its int value, or its name with spaces in place of underscores. "Color" gives a
 * brush, "Name" gives the enum name with underscores shown as spaces, and "ToolTip" gives the
 * description variable. Any exception is logged and returns a gray brush, whatever the parameter.
 */
using Daldevik.Core.Mvvm.Models;
using Daldevik.Mvvm.Views;
using Daldevik.Utility;
using Daldevik.Utility.Extensions;
using Daldevik.Utility.Mvvm.ViewModels;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;

namespace Daldevik.Core.Mvvm.Views.Converters
{
	public class ConvStateColor : MarkupExtension, IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			try
			{
				// Other input types, null included, are treated as Open.
				StatusEnum s = StatusEnum.Open;
				if (value is StatusEnum)	s = (StatusEnum)value;
				else if (value is int)		s = (StatusEnum)value;
				else if (value is string)	s = value.ToString().Replace(" ", "_").ToEnum<StatusEnum>();

				Brush color = Brushes.White;
				string description = null;
				string name = s.ToString().Replace("_", " ");

				switch (s)
				{
					case StatusEnum.Cancelled: case StatusEnum.Rejected: color = Brushes.Red;break;
					case StatusEnum.Accepted: color = Brushes.DarkGreen; break;
					// FindResource throws when MainPage.Instance lacks the key, which lands in the
					// catch and yields gray.
					case StatusEnum.Other: color = MainPage.Instance.FindResource("DisabledBrush") as SolidColorBrush; break;
					case StatusEnum.Marked: case StatusEnum.Open: case StatusEnum.Unmarked: color = MainPage.Instance.FindResource("SelectBrush") as SolidColorBrush; break;
					case StatusEnum.Completed: color = MainPage.Instance.FindResource("DarkBlueBrush") as SolidColorBrush; break;
				}


				// An unknown or missing parameter returns null.
				switch (parameter as string)
				{
					case "Color": return color;
					case "ToolTip": return description;
					case "Name": return name;
					default: return null;
				}
			}
			catch (Exception e)
			{
				e.LogException(); return Brushes.Gray;	
			}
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
