/*
 * Builds a horizontal gradient brush that shows a color as one channel runs from 0 to 255, with
 * the other three channels held at the input color's values. It is a one-way multi-binding
 * converter for ColorPicker channels.
 */
using System;
using System.Linq;
using System.Windows.Data;
using System.Windows.Media;

namespace renriTra.Wpf {
    public class ColorGradientConverter : IMultiValueConverter {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            // Expects the color first and the channel second; values of other types make these
            // casts throw.
            var color = (Color)values[0];
            var channel = (ColorPicker.ColorChannel)values[1];

            var from = Colors.Transparent;
            var to = Colors.Transparent;

            // Example: A=255 R=10 G=20 B=30 with Green gives a gradient from (255,10,0,30) to
            // (255,10,255,30). A channel value not listed here leaves both ends transparent.
            switch (channel) {
                case ColorPicker.ColorChannel.Red:
                    from = Color.FromArgb(color.A, 0, color.G, color.B);
                    to = Color.FromArgb(color.A, 255, color.G, color.B);
                    break;
                case ColorPicker.ColorChannel.Green:
                    from = Color.FromArgb(color.A, color.R, 0, color.B);
                    to = Color.FromArgb(color.A, color.R, 255, color.B);
                    break;
                case ColorPicker.ColorChannel.Blue:
                    from = Color.FromArgb(color.A, color.R, color.G, 0);
                    to = Color.FromArgb(color.A, color.R, color.G, 255);
                    break;
                case ColorPicker.ColorChannel.Alpha:
                    from = Color.FromArgb(0, color.R, color.G, color.B);
                    to = Color.FromArgb(255, color.R, color.G, color.B);
                    break;
            }

            // An angle of 0 runs the gradient from left to right.
            return new LinearGradientBrush(from, to, 0);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
}
