/*
 * Inverts a bound bool in both directions, so two-way bindings write back the negation. A null or
 * non-bool value makes the cast throw.
 */
using System.Globalization;

namespace norvinia.Converters
{
    public class NegateBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }

        public object? ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }
    }
}
