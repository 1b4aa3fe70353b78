/*
 * Draws a hue spectrum strip, vertical or horizontal, and lets the user pick a hue by pressing and
 * dragging on it. Hue runs from 0 to 359 and maps linearly onto the strip's length, with 360 units
 * across the full length. OnRender paints one colored line per pixel and then black triangular
 * markers at the current hue. Mouse input goes through SelectHue, which subclasses can override,
 * and changes to Hue or Orientation invalidate the visual so it redraws.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using renriTra.Drawing;
using System.Windows.Media;
using System.Windows.Input;

namespace renriTra.Wpf.ColorPicker
{
    public class ColorHueLine : Control
    {
        static ColorHueLine()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(ColorHueLine),
                new FrameworkPropertyMetadata(typeof(ColorHueLine)));
        }

        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register(
            "Orientation",
            typeof(Orientation),
            typeof(ColorHueLine),
            new UIPropertyMetadata(Orientation.Vertical, OrientationPropertyChanged));

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        private static void OrientationPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var hueLine = (ColorHueLine)obj;
            hueLine.CreateSelectionArrowsGeometry();
            hueLine.InvalidateVisual();
        }

        public static readonly DependencyProperty HueProperty =
            DependencyProperty.Register(
            "Hue",
            typeof(double),
            typeof(ColorHueLine),
            new UIPropertyMetadata(0.0, HuePropertyChanged, CoerceHueProperty));

        public double Hue
        {
            get { return (double)GetValue(HueProperty); }
            set { SetValue(HueProperty, value); }
        }

        /// <summary>
        /// Both Hue and Orientation changes need a redraw, because the marker position depends on
        /// both.
        /// </summary>
        private static void HuePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var hueLine = (ColorHueLine)obj;
            hueLine.CreateSelectionArrowsGeometry();
            hueLine.InvalidateVisual();
        }

        /// <summary>
        /// Clamps to 0 through 359, so a press at the far end, which computes 360, stores 359.
        /// Values are not wrapped, so -10 becomes 0 rather than 350.
        /// </summary>
        private static object CoerceHueProperty(DependencyObject obj, object value)
        {
            double hue = (double)value;
            return Math.Max(0.0, Math.Min(359.0, hue));
        }

        /// <summary>
        /// Builds two closed triangles, 10 px at the base and 7 px deep, pointing inward from
        /// opposite edges at the hue position. For a vertical strip 180 px high and Hue 90,
        /// positionY is 90 / 360 × 180 = 45. The segments are unstroked, so only the fill shows.
        /// </summary>
        private Geometry CreateSelectionArrowsGeometry()
        {
            double height = ActualHeight;
            double width = ActualWidth;

            var geometry = new PathGeometry();

            if (Orientation == Orientation.Vertical)
            {
                double positionY = Hue / 360 * height;

                var figure0 = new PathFigure() { StartPoint = new Point(0, positionY - 5), IsClosed = true };
                figure0.Segments.Add(new LineSegment(new Point(7, positionY), false));
                figure0.Segments.Add(new LineSegment(new Point(0, positionY + 5), false));
                geometry.Figures.Add(figure0);

                var figure1 = new PathFigure() { StartPoint = new Point(width, positionY - 5), IsClosed = true };
                figure1.Segments.Add(new LineSegment(new Point(width - 7, positionY), false));
                figure1.Segments.Add(new LineSegment(new Point(width, positionY + 5), false));
                geometry.Figures.Add(figure1);
            }
            else
            {
                double positionX = Hue / 360 * width;

                var figure0 = new PathFigure() { StartPoint = new Point(positionX - 5, 0), IsClosed = true };
                figure0.Segments.Add(new LineSegment(new Point(positionX, 7), false));
                figure0.Segments.Add(new LineSegment(new Point(positionX + 5, 0), false));
                geometry.Figures.Add(figure0);

                var figure1 = new PathFigure() { StartPoint = new Point(positionX - 5, height), IsClosed = true };
                figure1.Segments.Add(new LineSegment(new Point(positionX, height - 7), false));
                figure1.Segments.Add(new LineSegment(new Point(positionX + 5, height), false));
                geometry.Figures.Add(figure1);
            }

            return geometry;
        }

        protected override void OnRender(DrawingContext dc)
        {
            double height = ActualHeight;
            double width = ActualWidth;

            var hsv = ColorHsv.FromHsv(0, 1, 1);
            double hue = 0;
            double deltaHue;

            if (Orientation == Orientation.Vertical)
            {
                // One step per pixel row: a height of 180 gives deltaHue 2, so row 0 is hue 0 and
                // row 179 is hue 358. The Min with 359 keeps the hue at or below 359 when the
                // running sum reaches 360.
                deltaHue = 360.0 / height;

                for (double pos = 0; pos < height; ++pos)
                {
                    var gradientBrush = new SolidColorBrush(hsv.ToColor());
                    dc.DrawLine(new Pen(gradientBrush, 1), new Point(0, pos), new Point(width, pos));
                    hue += deltaHue;
                    hsv.Hue = Math.Min(359, hue);
                }
            }
            else
            {
                // Same per-pixel stepping across columns, with a new brush and pen for each
                // column.
                deltaHue = 360.0 / width;

                for (double pos = 0; pos < width; ++pos)
                {
                    var gradientBrush = new SolidColorBrush(hsv.ToColor());
                    dc.DrawLine(new Pen(gradientBrush, 1), new Point(pos, 0), new Point(pos, height));
                    hue += deltaHue;
                    hsv.Hue = Math.Min(359, hue);
                }
            }

            // The markers are drawn last so they sit on top of the spectrum.
            dc.DrawGeometry(Brushes.Black, null, CreateSelectionArrowsGeometry());
        }

        /// <summary>
        /// Inverse of the marker mapping: the pointer is clamped to the strip, then scaled so 0 px
        /// gives hue 0 and the full length gives 360, which coercion lowers to 359. A pointer at Y
        /// 45 on a 180 px strip gives 90.
        /// </summary>
        protected virtual void SelectHue(Point position)
        {
            if (Orientation == Orientation.Vertical)
            {
                double height = ActualHeight;
                position.Y = Math.Max(0, Math.Min(height, position.Y));
                Hue = position.Y * 360 / height;
            }
            else
            {
                double width = ActualWidth;
                position.X = Math.Max(0, Math.Min(width, position.X));
                Hue = position.X * 360 / width;
            }
        }

        /// <summary>
        /// A press selects immediately and captures the mouse, so dragging past the ends keeps
        /// updating while the clamp in SelectHue pins the hue to the end.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            SelectHue(e.GetPosition(this));
            Focus();
            CaptureMouse();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (IsMouseCaptured)
            {
                SelectHue(e.GetPosition(this));
            }
        }

        /// <summary>
        /// Selects once more at the release position before releasing capture, so the last pointer
        /// position is always applied.
        /// </summary>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);

            if (IsMouseCaptured)
            {
                SelectHue(e.GetPosition(this));
                ReleaseMouseCapture();
            }
        }
    }
}
