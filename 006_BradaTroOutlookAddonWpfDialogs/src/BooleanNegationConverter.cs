/*
 * Negates a bool in both binding directions. Any other value, including null, yields
 * DependencyProperty.UnsetValue, so the binding falls back to its fallback or default value.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace BradaTro.Outlook.Addon.WpfDialogs {

    [ValueConversion(typeof(bool), typeof(bool))]
    public sealed class BooleanNegationConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            return ConvertInner(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            return ConvertInner(value);
        }

        object ConvertInner(object value) {
            if (value is bool) {
                return !(bool)value;
            } else {
                return DependencyProperty.UnsetValue;
            }
        }
    }

}
