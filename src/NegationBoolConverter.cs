/*
 * Inverts a bool both ways, so it also serves two-way bindings; a null or non-bool value throws
 * when unboxed.
 */
using System;
using System.Windows.Data;

namespace UnderGradFlash
{
	public class NegationBoolConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return !((bool)value);
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return !((bool)value);
		}
	}
}
