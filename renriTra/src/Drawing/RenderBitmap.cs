/*
 * A 32-bit ARGB pixel buffer drawn on in place: it wraps memory it is given, either a pointer such
 * as a WriteableBitmap's back buffer or a byte array, which it pins until disposed. Rows are
 * PixelWidth * 4 bytes apart, and each pixel is one 0xAARRGGBB value as in ColorArgb. Fills,
 * lines and copies are clipped to the bitmap, so callers may pass areas that reach past its edges.
 */
using System;
using System.Runtime.InteropServices;
using renriTra.Base;

namespace renriTra.Drawing
{
    public sealed unsafe class RenderBitmap : IDisposable
    {
        private IntPtr m_bits;
        private GCHandle m_pin;

        private RenderBitmap(IntPtr bits, int pixelWidth, int pixelHeight)
        {
            m_bits = bits;
            PixelWidth = pixelWidth;
            PixelHeight = pixelHeight;
        }

        /// <summary>
        /// Wraps <paramref name="bits"/>, which must hold pixelWidth * pixelHeight pixels. The
        /// memory stays the caller's and must outlive the bitmap.
        /// </summary>
        public static RenderBitmap Create(IntPtr bits, int pixelWidth, int pixelHeight)
        {
            return new RenderBitmap(bits, pixelWidth, pixelHeight);
        }

        /// <summary>
        /// Wraps <paramref name="bits"/>, pinned until the bitmap is disposed, so drawing changes
        /// the array itself.
        /// </summary>
        public static RenderBitmap Create(byte[] bits, int pixelWidth, int pixelHeight)
        {
            var pin = GCHandle.Alloc(bits, GCHandleType.Pinned);
            return new RenderBitmap(pin.AddrOfPinnedObject(), pixelWidth, pixelHeight) { m_pin = pin };
        }

        public int PixelWidth { get; private set; }
        public int PixelHeight { get; private set; }

        /// <summary>
        /// The number of bytes from one row to the next.
        /// </summary>
        public int Stride
        {
            get { return PixelWidth * 4; }
        }

        public IntPtr Bits
        {
            get { return m_bits; }
        }

        /// <summary>
        /// Fills the pixels from (left, top) up to but not including (right, bottom).
        /// </summary>
        public void FillRectangle(int left, int top, int right, int bottom, ColorArgb color)
        {
            left = Math.Max(0, left);
            top = Math.Max(0, top);
            right = Math.Min(PixelWidth, right);
            bottom = Math.Min(PixelHeight, bottom);

            for (int y = top; y < bottom && left < right; y++)
            {
                new Span<uint>(Row(y) + left, right - left).Fill(color.Value);
            }
        }

        public void FillRectangle(IntegerRect rect, ColorArgb color)
        {
            FillRectangle(rect.X, rect.Y, rect.Right, rect.Bottom, color);
        }

        /// <summary>
        /// Draws a one pixel wide line including both end points (Bresenham).
        /// </summary>
        public void DrawLine(int x1, int y1, int x2, int y2, ColorArgb color)
        {
            int dx = Math.Abs(x2 - x1), dy = -Math.Abs(y2 - y1);
            int stepX = x1 < x2 ? 1 : -1, stepY = y1 < y2 ? 1 : -1;
            int error = dx + dy;

            while (true)
            {
                if (x1 >= 0 && y1 >= 0 && x1 < PixelWidth && y1 < PixelHeight)
                {
                    Row(y1)[x1] = color.Value;
                }

                if (x1 == x2 && y1 == y2)
                {
                    break;
                }

                var error2 = 2 * error;
                if (error2 >= dy)
                {
                    error += dy;
                    x1 += stepX;
                }
                if (error2 <= dx)
                {
                    error += dx;
                    y1 += stepY;
                }
            }
        }

        /// <summary>
        /// Combines the pixels of <paramref name="sourceRect"/> in <paramref name="source"/> into
        /// this bitmap with their top left corner at (x, y). The source may be this bitmap, and the
        /// two areas may overlap when the pixels are copied.
        /// </summary>
        public void Blit(int x, int y, RenderBitmap source, IntegerRect sourceRect, RenderBitmapBlendMode blendMode = RenderBitmapBlendMode.Copy)
        {
            int sourceX = sourceRect.X, sourceY = sourceRect.Y;
            int width = sourceRect.Width, height = sourceRect.Height;

            // clip to the top left edges of both bitmaps, moving both corners alike
            var shiftX = Math.Max(Math.Max(0, -sourceX), -x);
            var shiftY = Math.Max(Math.Max(0, -sourceY), -y);
            sourceX += shiftX;
            x += shiftX;
            width -= shiftX;
            sourceY += shiftY;
            y += shiftY;
            height -= shiftY;

            // clip to the bottom right edges of both bitmaps
            width = Math.Min(width, Math.Min(source.PixelWidth - sourceX, PixelWidth - x));
            height = Math.Min(height, Math.Min(source.PixelHeight - sourceY, PixelHeight - y));

            // Moving down within one buffer copies the bottom row first, so no row is overwritten
            // before it is read.
            var downwards = y > sourceY;

            for (int i = 0; i < height && width > 0; i++)
            {
                var row = downwards ? height - 1 - i : i;
                var from = source.Row(sourceY + row) + sourceX;
                var to = Row(y + row) + x;

                if (blendMode == RenderBitmapBlendMode.Copy)
                {
                    Buffer.MemoryCopy(from, to, width * 4L, width * 4L);
                    continue;
                }

                for (int column = 0; column < width; column++)
                {
                    to[column] = blendMode == RenderBitmapBlendMode.AlphaBlend ? AlphaBlend(from[column], to[column]) : AlphaComposite(from[column], to[column]);
                }
            }
        }

        /// <summary>
        /// Moves the pixels of <paramref name="sourceRect"/> within this bitmap so that its top
        /// left corner lands on (x, y).
        /// </summary>
        public void MoveBits(int x, int y, IntegerRect sourceRect)
        {
            Blit(x, y, this, sourceRect);
        }

        public void MoveBits(IntegerPoint destination, IntegerRect sourceRect)
        {
            MoveBits(destination.X, destination.Y, sourceRect);
        }

        public void Dispose()
        {
            if (m_pin.IsAllocated)
            {
                m_pin.Free();
            }

            m_bits = IntPtr.Zero;
        }

        private uint* Row(int y)
        {
            return (uint*)((byte*)m_bits + (long)y * Stride);
        }

        /// <summary>
        /// Mixes the color channels by the source alpha; the destination keeps its alpha.
        /// </summary>
        private static uint AlphaBlend(uint source, uint destination)
        {
            uint alpha = source >> 24;
            uint result = destination & 0xff000000;

            for (int shift = 0; shift < 24; shift += 8)
            {
                uint mixed = (((source >> shift) & 0xff) * alpha + ((destination >> shift) & 0xff) * (255 - alpha) + 127) / 255;
                result |= mixed << shift;
            }

            return result;
        }

        /// <summary>
        /// Lays the source over the destination ("source over"): the alphas combine and each color
        /// channel is weighted by the alpha it comes with.
        /// </summary>
        private static uint AlphaComposite(uint source, uint destination)
        {
            uint sourceAlpha = source >> 24;
            uint destinationWeight = (destination >> 24) * (255 - sourceAlpha);
            uint alpha = sourceAlpha * 255 + destinationWeight;

            if (alpha == 0)
            {
                return 0;
            }

            uint result = ((alpha + 127) / 255) << 24;

            for (int shift = 0; shift < 24; shift += 8)
            {
                uint mixed = (((source >> shift) & 0xff) * sourceAlpha * 255 + ((destination >> shift) & 0xff) * destinationWeight + alpha / 2) / alpha;
                result |= mixed << shift;
            }

            return result;
        }
    }
}
