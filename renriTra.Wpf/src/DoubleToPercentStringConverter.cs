/*
 * Formats a fraction as a percent string and parses it back: 0.25 becomes "25%" and "25%" becomes
 * 0.25.
 */
using System;
using System.Windows.Data;

namespace renriTra.Wpf {
    public class DoubleToPercentStringConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            var val = (double)value;
            return (val * 100.0) + "%";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            var stringValue = (string)value;
            // Trailing percent signs are stripped. double.Parse throws on text that is not a
            // number.
            stringValue = stringValue.TrimEnd('%');


            return double.Parse(stringValue) / 100.0;
        }
    }
}
