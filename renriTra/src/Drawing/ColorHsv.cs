/*
 * A color as hue, saturation and value: Hue in degrees from 0 up to 360, Saturation and Value from
 * 0 to 1. It carries no alpha. ColorArgb.FromHsv converts it back to ARGB.
 */
using System;

namespace renriTra.Drawing
{
    public struct ColorHsv
    {
        public double Hue { get; set; }
        public double Saturation { get; set; }
        public double Value { get; set; }

        public static ColorHsv FromHsv(double hue, double saturation, double value)
        {
            return new ColorHsv { Hue = hue, Saturation = saturation, Value = value };
        }

        /// <summary>
        /// Converts the red, green and blue channels; alpha is dropped. Grays get hue 0, and black
        /// also gets saturation 0.
        /// </summary>
        public static ColorHsv FromRgb(ColorArgb argb)
        {
            double r = argb.R / 255d, g = argb.G / 255d, b = argb.B / 255d;
            double max = Math.Max(r, Math.Max(g, b));
            double delta = max - Math.Min(r, Math.Min(g, b));

            return FromHsv(GetHue(r, g, b, max, delta), max == 0 ? 0 : delta / max, max);
        }

        /// <summary>
        /// The hue shared by HSV and HSL: the angle of the strongest channel, moved towards the
        /// next one by the difference of the other two.
        /// </summary>
        internal static double GetHue(double r, double g, double b, double max, double delta)
        {
            double hue;

            if (delta == 0)
            {
                return 0;
            }
            else if (max == r)
            {
                hue = (g - b) / delta;
            }
            else if (max == g)
            {
                hue = (b - r) / delta + 2;
            }
            else
            {
                hue = (r - g) / delta + 4;
            }

            hue *= 60;
            return hue < 0 ? hue + 360 : hue;
        }
    }
}
