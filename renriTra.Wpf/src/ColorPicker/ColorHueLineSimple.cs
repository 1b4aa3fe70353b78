/*
 * Replaces the continuous strip with twelve swatches 30 degrees apart and snaps selection to those
 * steps. Each swatch is outlined in black. The swatch whose hue rounds to the current Hue gets an
 * inner frame, black when intensity is 0.5 or more and white otherwise.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;
using renriTra.Drawing;
using System.Windows;

namespace renriTra.Wpf.ColorPicker
{
    public class ColorHueLineSimple : ColorHueLine
    {
        static ColorHueLineSimple()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(ColorHueLineSimple),
                new FrameworkPropertyMetadata(typeof(ColorHueLineSimple)));
        }

        private const int DeltaHue = 30;

        protected override void OnRender(DrawingContext dc)
        {
            double height = ActualHeight;
            double width = ActualWidth;

            var hsv = ColorHsv.FromHsv(0, 1, 1);
            double hue = 0;
            double deltaHue = DeltaHue;

            var borderPen = new Pen(Brushes.White, 1);
            var blackPen = new Pen(Brushes.Black, 1);

            // 360 / 30 gives 12 swatches. Swatch hues run 0, 30, … 330, so the Min with 359 never
            // applies here.
            int countHue = (int)Math.Round(360.0 / deltaHue);

            // Aliased edges keep the 1 px outlines on whole pixels instead of blurring them across
            // two.
            RenderOptions.SetEdgeMode(this, EdgeMode.Aliased);

            if (Orientation == Orientation.Vertical)
            {
                // Swatches start one pixel down, and one pixel is taken from the height, so a
                // height of 121 gives twelve 10 px swatches starting at Y 1.
                double itemHeight = (height - 1) / countHue;
                double position = 1.0;

                for (int i = 0; i < countHue; ++i)
                {
                    var gradientBrush = new SolidColorBrush(hsv.ToColor());
                    var rect = new Rect(1, position, width - 2, itemHeight);
                    dc.DrawRectangle(gradientBrush, blackPen, rect);

                    if (Math.Round(hsv.Hue) == Math.Round(Hue))
                    {
                        var colorArgb = ColorArgb.FromHsv(hsv);
                        // An intensity of 0.5 or more picks the black frame, otherwise white, so
                        // the frame contrasts with the swatch.
                        bool isDarkIntensity = colorArgb.GetIntensity() >= 0.5f;
                        dc.DrawRectangle(null, isDarkIntensity ? blackPen : borderPen, Rect.Inflate(rect, -1, -1));
                    }

                    hue += deltaHue;
                    position += itemHeight;
                    hsv.Hue = Math.Min(359, hue);
                }
            }
            else
            {
                // Horizontally, swatches start at X 0 and one pixel is taken from the width, so a
                // width of 241 gives 20 px swatches.
                double itemWidth = (width - 1) / countHue;
                double position = 0.0;

                for (int i = 0; i < countHue; ++i)
                {
                    var gradientBrush = new SolidColorBrush(hsv.ToColor());
                    var rect = new Rect(position, 1, itemWidth, height - 2);
                    dc.DrawRectangle(gradientBrush, blackPen, rect);

                    if (Math.Round(hsv.Hue) == Math.Round(Hue))
                    {
                        var colorArgb = ColorArgb.FromHsv(hsv);
                        bool isDarkIntensity = colorArgb.GetIntensity() >= 0.5f;
                        dc.DrawRectangle(null, isDarkIntensity ? blackPen : borderPen, Rect.Inflate(rect, -1, -1));
                    }

                    hue += deltaHue;
                    position += itemWidth;
                    hsv.Hue = Math.Min(359, hue);
                }
            }
        }

        /// <summary>
        /// Snaps down to a multiple of 30 by integer division: Y 55 on a 120 px strip gives 165,
        /// then 165 / 30 = 5 and 5 × 30 = 150. The far end gives 360, taken as 359 before snapping,
        /// so it selects the last swatch, 330.
        /// </summary>
        protected override void SelectHue(Point position)
        {
            if (Orientation == Orientation.Vertical)
            {
                double height = ActualHeight;
                position.Y = Math.Max(0, Math.Min(height, position.Y));
                Hue = Math.Min(359, (int)(position.Y * 360 / height)) / DeltaHue * DeltaHue;
            }
            else
            {
                double width = ActualWidth;
                position.X = Math.Max(0, Math.Min(width, position.X));
                Hue = Math.Min(359, (int)(position.X * 360 / width)) / DeltaHue * DeltaHue;
            }
        }
    }
}
