/*
 * Two converters turn a bound string into a MAUI value. StringToColor parses a color name or code
 * with the graphics ColorTypeConverter, and StringToMapType picks a map type from a fixed set of
 * names.
 */
using Microsoft.Maui.Graphics.Converters;
using System.Globalization;

namespace norvinia.Converters
{
    public class StringToColor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The cast throws for a non-string value. Null, empty and whitespace all become
            // Transparent.
            var strValue = string.IsNullOrWhiteSpace((string)value) ? "Transparent" : (string)value;

            ColorTypeConverter converter = new ColorTypeConverter();
            return (Color)converter.ConvertFromInvariantString(strValue);
        }

        public object? ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return "White";
        }
    }

    public class StringToMapType : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Blank input falls back to Hybrid, the same result as any unrecognized name.
            var strValue = string.IsNullOrWhiteSpace((string)value) ? "Hybrid" : (string)value;

            switch (strValue)
            {
                case "Street": return Microsoft.Maui.Maps.MapType.Street;
                case "Satellite": return Microsoft.Maui.Maps.MapType.Satellite;
                // Matching is exact and case-sensitive, so "street" also gives Hybrid.
                default: return Microsoft.Maui.Maps.MapType.Hybrid;
            }
        }

        public object? ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return "White";
        }
    }
}
