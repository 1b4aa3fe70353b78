/*
 * Tests RenderBitmap drawing on caller-owned byte arrays of 32-bit pixels, and the HSV, HSL and
 * intensity functions of ColorArgb. Each test creates a bitmap over a zeroed array with a width
 * and height, draws, disposes it, then reads the array back through Pixels. Expected values are
 * therefore listed row by row from the top-left pixel. Shapes that reach outside the bitmap check
 * clipping, and one-pixel bitmaps check blending.
 */
using System;
using System.Linq;
using renriTra.Base;
using renriTra.Drawing;
using Xunit;

namespace renriTra.Tests
{
    public class DrawingTests
    {
        /// <summary>
        /// FromRgb gives an opaque color, which reads back as 0xffff0000 below.
        /// </summary>
        static readonly ColorArgb Red = ColorArgb.FromRgb(0xff0000);

        /// <summary>Reads the pixels of a 32-bit buffer as 0xAARRGGBB values.</summary>
        static uint[] Pixels(byte[] bits)
        {
            // BitConverter uses machine byte order, so on a little-endian machine the stored bytes
            // B, G, R, A form 0xAARRGGBB. Integer division drops any trailing partial pixel.
            return Enumerable.Range(0, bits.Length / 4).Select(i => BitConverter.ToUInt32(bits, i * 4)).ToArray();
        }

        [Fact]
        public void FillRectangleFillsUpToRightAndBottomEdgeClippedToTheBitmap()
        {
            var bits = new byte[3 * 2 * 4];
            using (var bitmap = RenderBitmap.Create(bits, 3, 2))
            {
                // The arguments read as left, top, right, bottom with right and bottom exclusive.
                // The rectangle (-5,1)-(2,9) clips to columns 0 and 1 of row 1 in a 3x2 bitmap,
                // which are pixel indexes 3 and 4. FromArgb keeps alpha 0x80.
                bitmap.FillRectangle(-5, 1, 2, 9, ColorArgb.FromArgb(0x80, 0x102030));
            }

            Assert.Equal(new uint[] { 0, 0, 0, 0x80102030, 0x80102030, 0 }, Pixels(bits));
            // In memory a pixel is blue, green, red, alpha, as in a Bgra32 or Format32bppArgb bitmap.
            Assert.Equal(new byte[] { 0x30, 0x20, 0x10, 0x80 }, bits.Skip(12).Take(4));
        }

        [Fact]
        public void DrawLineSetsBothEndsAndSkipsPixelsOutsideTheBitmap()
        {
            var bits = new byte[3 * 3 * 4];
            using (var bitmap = RenderBitmap.Create(bits, 3, 3))
            {
                // Of the diagonal from (-1,-1) to (3,3), only (0,0), (1,1) and (2,2) lie inside,
                // at indexes 0, 4 and 8. The zero-length line still sets its single pixel (2,0),
                // at index 2.
                bitmap.DrawLine(-1, -1, 3, 3, Red);
                bitmap.DrawLine(2, 0, 2, 0, Red);
            }

            var r = 0xffff0000;
            Assert.Equal(new uint[] { r, 0, r, 0, r, 0, 0, 0, r }, Pixels(bits));
        }

        [Fact]
        public void BlitCopiesTheSourceAreaClippedToBothBitmaps()
        {
            var sourceBits = new byte[2 * 2 * 4];
            var destinationBits = new byte[3 * 2 * 4];
            using (var source = RenderBitmap.Create(sourceBits, 2, 2))
            using (var destination = RenderBitmap.Create(destinationBits, 3, 2))
            {
                // The source gets a red left column and a blue pixel at (1,1). The area's top-left
                // (-1,0) is placed at (1,-1), so source (0,1) lands on destination (2,0), which is
                // index 2. Source row 0 falls above the destination, source column -1 is outside
                // the source, and blue (1,1) lands at x 3, outside the 3-wide destination.
                source.FillRectangle(0, 0, 1, 2, Red);
                source.FillRectangle(1, 1, 2, 2, ColorArgb.FromRgb(0x0000ff));

                // The area reaches left of the source and right of and above the destination.
                destination.Blit(1, -1, source, new IntegerRect(-1, 0, 4, 2));
            }

            Assert.Equal(new uint[] { 0, 0, 0xffff0000, 0, 0, 0 }, Pixels(destinationBits));
        }

        /// <summary>
        /// Source 0x80ff0000 is red at alpha 128 of 255. Over opaque blue, red becomes 255*128/255
        /// = 0x80 and blue becomes 255*127/255 = 0x7f, with alpha staying 0xff.
        /// </summary>
        [Theory]
        [InlineData(RenderBitmapBlendMode.AlphaBlend, 0xff0000ffu, 0xff80007fu)]
        [InlineData(RenderBitmapBlendMode.AlphaComposite, 0xff0000ffu, 0xff80007fu)]
        // Blending keeps the destination's alpha; compositing over nothing leaves the source.
        [InlineData(RenderBitmapBlendMode.AlphaBlend, 0u, 0x00800000u)]
        [InlineData(RenderBitmapBlendMode.AlphaComposite, 0u, 0x80ff0000u)]
        public void BlitBlendsHalfTransparentRedOverTheDestination(RenderBitmapBlendMode mode, uint destination, uint expected)
        {
            // GetBytes lays the uint out in machine order, so the one-pixel buffer round-trips
            // with the read in the assert.
            var sourceBits = BitConverter.GetBytes(0x80ff0000u);
            var destinationBits = BitConverter.GetBytes(destination);
            using (var sourceBitmap = RenderBitmap.Create(sourceBits, 1, 1))
            using (var destinationBitmap = RenderBitmap.Create(destinationBits, 1, 1))
            {
                destinationBitmap.Blit(0, 0, sourceBitmap, new IntegerRect(0, 0, 1, 1), mode);
            }

            Assert.Equal(expected, BitConverter.ToUInt32(destinationBits, 0));
        }

        [Fact]
        public void MoveBitsShiftsOverlappingRowsWithoutSmearing()
        {
            // Rows are filled with 1, 2 and 3. Moving rows 0–1 down one gives rows 1, 1, 2, and
            // copying top-down would instead smear this to 1, 1, 1. Moving column 0 (1, 1, 2)
            // right by one then fills column 1 with the same values.
            var bits = new byte[2 * 3 * 4];
            using (var bitmap = RenderBitmap.Create(bits, 2, 3))
            {
                bitmap.FillRectangle(0, 0, 2, 1, ColorArgb.FromRgb(1));
                bitmap.FillRectangle(0, 1, 2, 2, ColorArgb.FromRgb(2));
                bitmap.FillRectangle(0, 2, 2, 3, ColorArgb.FromRgb(3));

                // down by one row, then right by one pixel
                bitmap.MoveBits(0, 1, new IntegerRect(0, 0, 2, 2));
                bitmap.MoveBits(new IntegerPoint(1, 0), new IntegerRect(0, 0, 1, 3));
            }

            Assert.Equal(new uint[] { 0xff000001, 0xff000001, 0xff000001, 0xff000001, 0xff000002, 0xff000002 }, Pixels(bits));
        }

        /// <summary>
        /// For 0xff8080, saturation is (255-128)/255 = 0.498. For 0x008080, value is 128/255 =
        /// 0.502. The 0x40 alpha must not affect the HSV result, since the round trip is compared
        /// with the opaque FromRgb. Converting the rounded inputs back must still land on the
        /// original bytes, for example 0.502*255 = 128.01 becomes 128.
        /// </summary>
        [Theory]
        [InlineData(0xff0000, 0, 1, 1)]
        [InlineData(0xffff00, 60, 1, 1)]
        [InlineData(0x00ff00, 120, 1, 1)]
        [InlineData(0x008080, 180, 1, 0.502)]
        [InlineData(0x0000ff, 240, 1, 1)]
        [InlineData(0xff00ff, 300, 1, 1)]
        [InlineData(0xff8080, 0, 0.498, 1)]
        [InlineData(0x000000, 0, 0, 0)]
        public void HsvConvertsToAndFromKnownColors(int rgb, double hue, double saturation, double value)
        {
            var hsv = ColorHsv.FromRgb(ColorArgb.FromArgb(0x40, rgb));

            Assert.Equal(hue, hsv.Hue, 3);
            Assert.Equal(saturation, hsv.Saturation, 3);
            Assert.Equal(value, hsv.Value, 3);
            Assert.Equal(ColorArgb.FromRgb(rgb), ColorArgb.FromHsv(ColorHsv.FromHsv(hue, saturation, value)));
        }

        /// <summary>
        /// Lightness is (max+min)/510: (0+128)/510 = 0.251 and (255+128)/510 = 0.751. For 0x40bf40,
        /// lightness is (191+64)/510 = 0.5 and saturation is 127/255 = 0.498. Gray has saturation 0
        /// and hue 0.
        /// </summary>
        [Theory]
        [InlineData(0xff0000, 0, 1, 0.5)]
        [InlineData(0x000080, 240, 1, 0.251)]
        [InlineData(0xff8080, 0, 1, 0.751)]
        [InlineData(0x40bf40, 120, 0.498, 0.5)]
        [InlineData(0x808080, 0, 0, 0.502)]
        public void HslConvertsToAndFromKnownColors(int rgb, double hue, double saturation, double lightness)
        {
            var hsl = ColorHsl.FromRgb(ColorArgb.FromRgb(rgb));

            Assert.Equal(hue, hsl.Hue, 3);
            Assert.Equal(saturation, hsl.Saturation, 3);
            Assert.Equal(lightness, hsl.Lightness, 3);
            Assert.Equal(ColorArgb.FromRgb(rgb), ColorArgb.FromHsl(new ColorHsl { Hue = hue, Saturation = saturation, Lightness = lightness }));
        }

        [Fact]
        public void IntensityTellsBrightColorsFromDarkOnes()
        {
            // Yellow must count as bright, blue as dark, and white must reach 1 to four decimal
            // places.
            Assert.True(ColorArgb.FromRgb(0xffff00).GetIntensity() >= 0.5f);
            Assert.True(ColorArgb.FromRgb(0x0000ff).GetIntensity() < 0.5f);
            Assert.Equal(1f, ColorArgb.FromRgb(0xffffff).GetIntensity(), 4);
        }
    }
}
