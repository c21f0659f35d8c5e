/*
 * Shows a Color by its name from Colors when one matches, otherwise by the Color's own string
 * form.
 */
using System.Linq;
using System.Reflection;
using System.Windows.Data;
using System.Windows.Media;
using System;

namespace UnderGradFlash
{
	public class ColorNameToStringValueConverter : IValueConverter
	{
		/// <summary>
		/// Filled once by the static constructor through reflection, so each conversion scans the
		/// cached list instead of reflecting again.
		/// </summary>
		static PropertyInfo[] propertyInfos;

		static ColorNameToStringValueConverter()
		{
			Type type = typeof(Colors);
			propertyInfos = type.GetProperties(BindingFlags.Static | BindingFlags.Public);
		}

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			string name;
			{
				name =
					(
					  from p in propertyInfos where p.PropertyType == typeof(Color) && (Color)p.GetValue(null, null) == (Color)value
					  select p.Name
					).FirstOrDefault();

				if (!string.IsNullOrEmpty(name))
				{
					return name;
				}
			}
			// With no matching name, FirstOrDefault gives null and the Color's ToString text is
			// shown instead.
			return value.ToString();
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
