/*
 * A color as hue, saturation and lightness: Hue in degrees from 0 up to 360, Saturation and
 * Lightness from 0 to 1. It carries no alpha. ColorArgb.FromHsl converts it back to ARGB.
 */
using System;

namespace renriTra.Drawing
{
    public struct ColorHsl
    {
        public double Hue { get; set; }
        public double Saturation { get; set; }
        public double Lightness { get; set; }

        /// <summary>
        /// Converts the red, green and blue channels; alpha is dropped. Grays get hue and
        /// saturation 0.
        /// </summary>
        public static ColorHsl FromRgb(ColorArgb argb)
        {
            double r = argb.R / 255d, g = argb.G / 255d, b = argb.B / 255d;
            double max = Math.Max(r, Math.Max(g, b));
            double min = Math.Min(r, Math.Min(g, b));
            double delta = max - min;
            double lightness = (max + min) / 2;

            return new ColorHsl
            {
                Hue = ColorHsv.GetHue(r, g, b, max, delta),
                Saturation = delta == 0 ? 0 : delta / (1 - Math.Abs(2 * lightness - 1)),
                Lightness = lightness
            };
        }
    }
}
