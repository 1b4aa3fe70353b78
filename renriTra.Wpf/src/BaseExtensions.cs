/*
 * Extension methods that convert the core library's color and geometry values to their WPF
 * equivalents and back. Each method builds a new value from the source's components. HSV and HSL
 * colors have no WPF form, so they always pass through the ARGB type: to WPF by converting to ARGB
 * first, and from WPF by taking ARGB and then converting. Integer geometry widens to WPF's
 * double-based types, while WPF values map back only to the double-based core types.
 */
namespace renriTra.Wpf
{
    /// <summary>
    /// Wrapper for classes
    /// </summary>
    public static class BaseExtensions
    {
        /// <summary>
        /// Converts the specified object to a WPF color.
        /// </summary>
        /// <param name="argb">The ARGB color to convert.</param>
        /// <returns>The converted color.</returns>
        public static System.Windows.Media.Color ToColor(this Drawing.ColorArgb argb)
        {
            // The channels are copied across unchanged in alpha, red, green, blue order.
            // Color.FromArgb takes bytes, so no scaling or clamping happens here.
            return System.Windows.Media.Color.FromArgb(argb.A, argb.R, argb.G, argb.B);
        }

        /// <summary>
        /// Converts the specified object to a WPF color.
        /// </summary>
        /// <param name="hsv">The HSV color to convert.</param>
        /// <returns>The converted color.</returns>
        public static System.Windows.Media.Color ToColor(this Drawing.ColorHsv hsv)
        {
            // Goes through ColorArgb.FromHsv and then the ARGB overload above, so the result is
            // exactly what that ARGB conversion produces.
            return Drawing.ColorArgb.FromHsv(hsv).ToColor();
        }

        /// <summary>
        /// Converts the specified object to a WPF color.
        /// </summary>
        /// <param name="hsl">The HSL color to convert.</param>
        /// <returns>The converted color.</returns>
        public static System.Windows.Media.Color ToColor(this Drawing.ColorHsl hsl)
        {
            // Same route as the HSV overload, with ColorArgb.FromHsl doing the conversion before
            // the channels are copied.
            return Drawing.ColorArgb.FromHsl(hsl).ToColor();
        }

        /// <summary>
        /// Converts the specified object to a ARGB color.
        /// </summary>
        /// <param name="color">The color to convert.</param>
        /// <returns>The converted color.</returns>
        public static Drawing.ColorArgb ToArgb(this System.Windows.Media.Color color)
        {
            // This is the exact inverse of the ARGB ToColor overload. The same four bytes are
            // copied back, so a round trip keeps every channel.
            return Drawing.ColorArgb.FromArgb(color.A, color.R, color.G, color.B);
        }

        /// <summary>
        /// Converts the specified object to a HSV color.
        /// </summary>
        /// <param name="color">The color to convert.</param>
        /// <returns>The converted color.</returns>
        public static Drawing.ColorHsv ToHsv(this System.Windows.Media.Color color)
        {
            // Builds the ARGB value with ToArgb first and converts that to HSV. Converting back
            // with ToColor goes through ARGB again.
            return Drawing.ColorHsv.FromRgb(color.ToArgb());
        }

        /// <summary>
        /// Converts the specified object to a HSL color.
        /// </summary>
        /// <param name="color">The color to convert.</param>
        /// <returns>The converted color.</returns>
        public static Drawing.ColorHsl ToHsl(this System.Windows.Media.Color color)
        {
            // Same two-step route as ToHsv, but it ends in ColorHsl.FromRgb.
            return Drawing.ColorHsl.FromRgb(color.ToArgb());
        }

        /// <summary>
        /// Converts the specified object to a WPF <see cref="System.Windows.Rect"/>.
        /// </summary>
        /// <param name="rectangle">The <see cref="Base.IntegerRect"/> to convert.</param>
        /// <returns>The converted object.</returns>
        public static System.Windows.Rect ToRect(this Base.IntegerRect rectangle)
        {
            // Integer coordinates widen to double without loss. WPF's Rect constructor throws for
            // a negative width or height, so a core rectangle with a negative size cannot be
            // converted.
            return new System.Windows.Rect(rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height);
        }

        /// <summary>
        /// Converts the specified object to a WPF <see cref="System.Windows.Rect"/>.
        /// </summary>
        /// <param name="rectangle">The <see cref="Base.DoubleRect"/> to convert.</param>
        /// <returns>The converted object.</returns>
        public static System.Windows.Rect ToRect(this Base.DoubleRect rectangle)
        {
            // The same negative-size rule applies here, because the components go straight into
            // the Rect constructor.
            return new System.Windows.Rect(rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height);
        }

        /// <summary>
        /// Converts the specified object to a WPF <see cref="System.Windows.Point"/>.
        /// </summary>
        /// <param name="point">The <see cref="Base.IntegerPoint"/> to convert.</param>
        /// <returns>The converted object.</returns>
        public static System.Windows.Point ToPoint(this Base.IntegerPoint point)
        {
            // Widening from int to double is exact, so converting back with ToBasePoint yields the
            // same coordinates as doubles.
            return new System.Windows.Point(point.X, point.Y);
        }

        /// <summary>
        /// Converts the specified object to a WPF <see cref="System.Windows.Point"/>.
        /// </summary>
        /// <param name="point">The <see cref="Base.DoublePoint"/> to convert.</param>
        /// <returns>The converted object.</returns>
        public static System.Windows.Point ToPoint(this Base.DoublePoint point)
        {
            return new System.Windows.Point(point.X, point.Y);
        }

        /// <summary>
        /// Converts the specified object to a WPF <see cref="System.Windows.Size"/>.
        /// </summary>
        /// <param name="size">The <see cref="Base.IntegerSize"/> to convert.</param>
        /// <returns>The converted object.</returns>
        public static System.Windows.Size ToSize(this Base.IntegerSize size)
        {
            // WPF's Size constructor throws for negative dimensions, so the core size must have a
            // width and height of zero or more.
            return new System.Windows.Size(size.Width, size.Height);
        }

        /// <summary>
        /// Converts the specified object to a WPF <see cref="System.Windows.Size"/>.
        /// </summary>
        /// <param name="size">The <see cref="Base.DoubleSize"/> to convert.</param>
        /// <returns>The converted object.</returns>
        public static System.Windows.Size ToSize(this Base.DoubleSize size)
        {
            return new System.Windows.Size(size.Width, size.Height);
        }

        /// <summary>
        /// Converts the specified object to a WPF <see cref="System.Windows.Vector"/>.
        /// </summary>
        /// <param name="vector">The <see cref="Base.IntegerVector"/> to convert.</param>
        /// <returns>The converted object.</returns>
        public static System.Windows.Vector ToVector(this Base.IntegerVector vector)
        {
            // A vector has no sign restriction, so negative components pass through unchanged.
            return new System.Windows.Vector(vector.X, vector.Y);
        }

        /// <summary>
        /// Converts the specified object to a WPF <see cref="System.Windows.Vector"/>.
        /// </summary>
        /// <param name="vector">The <see cref="Base.DoubleVector"/> to convert.</param>
        /// <returns>The converted object.</returns>
        public static System.Windows.Vector ToVector(this Base.DoubleVector vector)
        {
            return new System.Windows.Vector(vector.X, vector.Y);
        }

        #region WPF

        /// <summary>
        /// Converts a <see cref="System.Windows.Rect"/> to a <see cref="Base.DoubleRect"/>.
        /// </summary>
        /// <param name="rect">The rectangle.</param>
        /// <returns>The converted rectangle.</returns>
        public static Base.DoubleRect ToBaseRect(this System.Windows.Rect rect)
        {
            // The result is always the double-based core rectangle. WPF's Rect.Empty has infinite
            // X and Y and negative-infinite width and height, and those values are copied across
            // as they are.
            return new Base.DoubleRect(rect.X, rect.Y, rect.Width, rect.Height);
        }

        /// <summary>
        /// Converts a <see cref="System.Windows.Point"/> to a <see cref="Base.DoublePoint"/>.
        /// </summary>
        /// <param name="point">The point.</param>
        /// <returns>The converted point.</returns>
        public static Base.DoublePoint ToBasePoint(this System.Windows.Point point)
        {
            // Fractional WPF coordinates are kept, because the target is the double-based core
            // point.
            return new Base.DoublePoint(point.X, point.Y);
        }

        /// <summary>
        /// Converts a <see cref="System.Windows.Size"/> to a <see cref="Base.DoubleSize"/>.
        /// </summary>
        /// <param name="size">The size.</param>
        /// <returns>The converted size.</returns>
        public static Base.DoubleSize ToBaseSize(this System.Windows.Size size)
        {
            // Both dimensions are copied directly. A WPF Size is never negative, although
            // Size.Empty carries negative-infinite components.
            return new Base.DoubleSize(size.Width, size.Height);
        }

        /// <summary>
        /// Converts a <see cref="System.Windows.Vector"/> to a <see cref="Base.DoubleVector"/>.
        /// </summary>
        /// <param name="vector">The vector.</param>
        /// <returns>The converted vector.</returns>
        public static Base.DoubleVector ToBaseVector(this System.Windows.Vector vector)
        {
            // Components are copied one to one, so this reverses the DoubleVector overload of
            // ToVector.
            return new Base.DoubleVector(vector.X, vector.Y);
        }

        #endregion
    }
}
