/*
 * Converts to true when the bound value is not null.
 */
using System;
using System.Windows.Data;

namespace renriTra.Wpf {
    public class NotNullToBooleanConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            return value != null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            // False writes null back to the source. True cannot produce an object, so the source
            // is left unchanged.
            if ((bool)value == false) {
                return null;
            }

            return System.Windows.Data.Binding.DoNothing;
        }
    }
}
