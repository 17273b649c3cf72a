/*
 * Alternates row colors in a list: the converter receives the item as value and the CollectionView
 * as parameter, finds the item's position in the view's ItemsSource, and returns OddColor or
 * EvenColor.
 */
using System.Globalization;
using System.Linq;

namespace norvinia.Converters
{
    public class IndexToColorConverter : IValueConverter
    {
        public Color EvenColor { get; set; }
        public Color OddColor { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var collectionView = parameter as CollectionView;
            var items = collectionView.ItemsSource.Cast<object>().ToList();
            // IndexOf finds the first equal item, so duplicates share one color. An item not found
            // gives -1, and -1 % 2 is -1, so it gets OddColor.
            if (items.IndexOf(value) % 2 != 0)
            {
                return OddColor;
            }

            return EvenColor;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
