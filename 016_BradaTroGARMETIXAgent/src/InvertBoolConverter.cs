/*
 * WPF binding converter that negates a bool in both directions, letting a binding show or accept
 * the opposite of a source property.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace BradaTro.GARMETIX.Agent
{
	[ValueConversion(typeof(bool), typeof(bool))]
	public class InvertBoolConverter : IValueConverter
	{
		public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
		{
			// Unboxing throws if value is null or not a bool.
			bool d = (bool)value;
			return !d;
		}

		public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
		{
			// Negation undoes itself, so converting back mirrors Convert.
			bool d = (bool)value;
			return !d;
		}
	}
}
