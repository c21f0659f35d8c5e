/*
 * Turns a Card into its 1-based position in Cards for display; a card not in the list gives 0,
 * since IndexOf returns -1.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;

namespace UnderGradFlash
{
	public class CardThumbnailItemIndexConverter : IValueConverter
	{
		public IList<Card> Cards;

		#region IValueConverter Members

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Cards must be set before binding uses the converter, or this line throws.
			return this.Cards.IndexOf(value as Card) + 1;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}

		#endregion
	}
}
