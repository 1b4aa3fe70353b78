/*
 * Maps a value in a min-max range to a width in proportion to where the value sits in that range.
 */
using System;
using System.Windows.Data;

namespace renriTra.Wpf {
    public class ValueToRelativeWidthConverter : IMultiValueConverter {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            if (values.Length >= 4) {
                double rValue = (double)values[0];
                double rMin = (double)values[1];
                double rMax = (double)values[2];
                double rWidth = (double)values[3];

                if (!double.IsInfinity(rMin) && !double.IsInfinity(rMax)) {

                    var rMargin = new System.Windows.Thickness(0);

                    if (values.Length >= 5) {
                        rMargin = (System.Windows.Thickness)values[4];
                    }

                    // Example: value 25, min 0, max 100, width 220 and a margin of 10 on each side
                    // give (220-20)*0.25 = 50. An optional fifth input supplies the margin.
                    rWidth = rWidth - (rMargin.Left + rMargin.Right);

                    double rD = rMax - rMin;

                    // An empty range, such as min and max both 0, gives a width of zero.
                    double rRatio = rD != 0 ? ((rValue - rMin) / rD) : 0;

                    return rWidth * rRatio;
                }
            }
            // Fewer than four inputs, or an infinite bound, gives a width of zero.
            return 0.0;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
}
