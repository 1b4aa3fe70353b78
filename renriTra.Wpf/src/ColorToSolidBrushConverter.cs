/*
 * Wraps a bound Color in a new SolidColorBrush on each conversion; it works one way only.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace renriTra.Wpf {
    public class ColorToSolidBrushConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            if (value != null && value is Color) {
                return new SolidColorBrush((Color)value);
            }
            // Null or non-Color input falls back to the shared transparent brush.
            return Brushes.Transparent;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
}
