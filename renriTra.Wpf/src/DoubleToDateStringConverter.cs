/*
 * Converts a day offset to a short date string, counted from the DateTime given as the converter
 * parameter, and parses such text back into an offset.
 */
using System;
using System.Windows.Data;

namespace renriTra.Wpf {
    public class DoubleToDateStringConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            var rDayOffset = (double)value;

            // Only the date part of the parameter counts. For example, an offset of 2.5 lands at
            // noon two days later and is printed as that date.
            var rReferenceDate = ((DateTime)parameter).Date;

            return rReferenceDate.AddDays(rDayOffset).ToShortDateString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            var rString = (string)value;

            var rReferenceDate = ((DateTime)parameter).Date;

            DateTime date;
            if (DateTime.TryParse(rString, out date)) {

                // Text that does not parse leaves the source unchanged through DoNothing.
                return (date - rReferenceDate).TotalDays;
            }

            return System.Windows.Data.Binding.DoNothing;
        }
    }
}
