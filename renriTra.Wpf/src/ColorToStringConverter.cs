/*
 * Converts between a Color and its text form through the registered Color type converter, using
 * the invariant culture in both directions.
 */
using System;
using System.Windows.Data;

namespace renriTra.Wpf {
    public class ColorToStringConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            var converter = System.ComponentModel.TypeDescriptor.GetConverter(typeof(System.Windows.Media.Color));

            try {
                return converter.ConvertToInvariantString(value);
            } catch {
                return System.Windows.Data.Binding.DoNothing;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            var converter = System.ComponentModel.TypeDescriptor.GetConverter(typeof(System.Windows.Media.Color));
            try {
                // Accepts the forms the Color converter parses, such as a named color or #AARRGGBB
                // hex. Invalid text leaves the source unchanged.
                return converter.ConvertFromInvariantString((string)value);
            } catch {
                return System.Windows.Data.Binding.DoNothing;
            }
        }
    }
}
