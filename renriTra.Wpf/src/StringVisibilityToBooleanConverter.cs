/*
 * Passes bound text to the IsVisible string extension and returns its result; it works one way
 * only.
 */
using System;
using System.Windows.Data;
using renriTra.Advanced;

namespace renriTra.Wpf {
    public class StringVisibilityToBooleanConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            // The as-cast turns any value that is not a string into null before IsVisible is
            // called.
            return (value as string).IsVisible();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
}
