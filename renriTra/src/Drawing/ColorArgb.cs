/*
 * A 32-bit color with alpha, red, green and blue channels, held as one 0xAARRGGBB value: the same
 * layout as a pixel of RenderBitmap. It is built from channels, from an alpha and a packed RGB
 * value, or from an HSV or HSL color, and reports its perceived brightness as GetIntensity.
 */
using System;

namespace renriTra.Drawing
{
    public struct ColorArgb
    {
        public static readonly ColorArgb Transparent = new ColorArgb(0);

        private readonly uint m_value;

        private ColorArgb(uint value)
        {
            m_value = value;
        }

        /// <summary>
        /// The packed 0xAARRGGBB value.
        /// </summary>
        internal uint Value
        {
            get { return m_value; }
        }

        public byte A { get { return (byte)(m_value >> 24); } }
        public byte R { get { return (byte)(m_value >> 16); } }
        public byte G { get { return (byte)(m_value >> 8); } }
        public byte B { get { return (byte)m_value; } }

        public static ColorArgb FromArgb(byte alpha, byte red, byte green, byte blue)
        {
            return new ColorArgb(((uint)alpha << 24) | ((uint)red << 16) | ((uint)green << 8) | blue);
        }

        /// <summary>
        /// Takes red, green and blue packed as 0xRRGGBB; higher bits of <paramref name="rgb"/> are
        /// ignored.
        /// </summary>
        public static ColorArgb FromArgb(byte alpha, int rgb)
        {
            return new ColorArgb(((uint)alpha << 24) | ((uint)rgb & 0xffffff));
        }

        /// <summary>
        /// An opaque color from red, green and blue packed as 0xRRGGBB.
        /// </summary>
        public static ColorArgb FromRgb(int rgb)
        {
            return FromArgb(0xff, rgb);
        }

        /// <summary>
        /// An opaque color from an HSV color.
        /// </summary>
        public static ColorArgb FromHsv(ColorHsv hsv)
        {
            var chroma = hsv.Value * hsv.Saturation;
            return FromChroma(hsv.Hue, chroma, hsv.Value - chroma);
        }

        /// <summary>
        /// An opaque color from an HSL color.
        /// </summary>
        public static ColorArgb FromHsl(ColorHsl hsl)
        {
            var chroma = (1 - Math.Abs(2 * hsl.Lightness - 1)) * hsl.Saturation;
            return FromChroma(hsl.Hue, chroma, hsl.Lightness - chroma / 2);
        }

        /// <summary>
        /// The perceived brightness from 0 (black) to 1 (white), weighting green most and blue
        /// least; alpha is not counted.
        /// </summary>
        public float GetIntensity()
        {
            return (0.299f * R + 0.587f * G + 0.114f * B) / 255f;
        }

        /// <summary>
        /// Places the chroma on the two channels of the hue's 60 degree sector and adds the
        /// lightness offset <paramref name="offset"/> to all three.
        /// </summary>
        private static ColorArgb FromChroma(double hue, double chroma, double offset)
        {
            var sector = ((hue % 360) + 360) % 360 / 60;
            var second = chroma * (1 - Math.Abs(sector % 2 - 1));
            double r = 0, g = 0, b = 0;

            switch ((int)sector)
            {
                case 0: r = chroma; g = second; break;
                case 1: r = second; g = chroma; break;
                case 2: g = chroma; b = second; break;
                case 3: g = second; b = chroma; break;
                case 4: r = second; b = chroma; break;
                default: r = chroma; b = second; break;
            }

            return FromArgb(0xff, ToByte(r + offset), ToByte(g + offset), ToByte(b + offset));
        }

        private static byte ToByte(double channel)
        {
            return (byte)Math.Round(Math.Max(0, Math.Min(1, channel)) * 255);
        }
    }
}
