/*
 * Lays out and hit-tests one grid of cells in two loops that must stay in step: OnRender draws the
 * grid and SelectSV maps a click back to a cell. Columns run from saturation 0 to 1 in
 * SaturationSteps equal steps, and each column runs from value 1 at the top down to 0. The first
 * column, at saturation 0, is a gray ramp with GraySteps rows instead of ValueSteps. The three
 * step counts are clamped dependency properties and redraw the grid when they change. A pick
 * always snaps Saturation and Value to the values of a cell.
 */
using System;
using System.Windows;
using System.Windows.Media;
using renriTra.Drawing;

namespace renriTra.Wpf.ColorPicker
{
	/// <summary>
	/// Extends the ColorSVPlane class by replacing the gradient background with a step-by-step (rectangles)
	/// background, and will also mark the currently selected (Saturation, Value) cell.
	/// This can be used to replace the ColorSVPlane control, which takes up a lot of space.
	/// This one will look like a color table.
	/// </summary>
	public class ColorSVPlaneSimple : ColorSVPlane
	{	 
		/// <summary>
		/// The default of 5 gives saturations 0, 0.25, 0.5, 0.75 and 1, and ValueSteps' default
		/// gives the same five values down each column.
		/// </summary>
		public static readonly DependencyProperty SaturationStepsProperty =
			DependencyProperty.Register(
				"SaturationSteps",
				typeof(int),
				typeof(ColorSVPlaneSimple),
				new UIPropertyMetadata(5, SaturationStepsPropertyChanged, CoerceSaturationStepsProperty));


		public static readonly DependencyProperty ValueStepsProperty =
			DependencyProperty.Register(
				"ValueSteps",
				typeof(int),
				typeof(ColorSVPlaneSimple),
				new UIPropertyMetadata(5, ValueStepsPropertyChanged, CoerceValueStepsProperty));

		public static readonly DependencyProperty GrayStepsProperty =
			DependencyProperty.Register(
				"GraySteps",
				typeof(int),
				typeof(ColorSVPlaneSimple),
				new UIPropertyMetadata(5, GrayStepsPropertyChanged, CoerceGrayStepsProperty));

		public int SaturationSteps
		{
			get { return (int)GetValue(SaturationStepsProperty); }
			set { SetValue(SaturationStepsProperty, value); }
		}

		private static void SaturationStepsPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			var c = (ColorSVPlaneSimple)obj;
			c.InvalidateVisual();
		}

		private static object CoerceSaturationStepsProperty(DependencyObject obj, object value)
		{
			var val = (int)value;

			// The lower bound of 2 keeps 1 / (steps - 1) in the layout from dividing by zero;
			// ValueSteps and GraySteps use the same 2 to 64 range.
			return Math.Max(2, Math.Min(64, val));
		}

		public int ValueSteps
		{
			get { return (int)GetValue(ValueStepsProperty); }
			set { SetValue(ValueStepsProperty, value); }
		}

		private static void ValueStepsPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			var c = (ColorSVPlaneSimple)obj;
			c.InvalidateVisual();
		}

		private static object CoerceValueStepsProperty(DependencyObject obj, object value)
		{
			var val = (int)value;

			return Math.Max(2, Math.Min(64, val));
		}
		
		public int GraySteps
		{
			get { return (int)GetValue(GrayStepsProperty); }
			set { SetValue(GrayStepsProperty, value); }
		}

		private static void GrayStepsPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			var c = (ColorSVPlaneSimple)obj;
			c.InvalidateVisual();
		}

		private static object CoerceGrayStepsProperty(DependencyObject obj, object value)
		{
			var val = (int)value;

			return Math.Max(2, Math.Min(64, val));
		}

		static ColorSVPlaneSimple()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(ColorSVPlaneSimple), new FrameworkPropertyMetadata(typeof(ColorSVPlaneSimple)));
		}

		protected override void OnRender(DrawingContext dc)
		{
			var w = ActualWidth;
			var h = ActualHeight;

			var colSvHsv = ColorHsv.FromHsv(Hue, 0d, 1d);

			int satSteps = SaturationSteps;
			int valSteps = ValueSteps;

			// Cells start at 1 and share the remaining w - 1 and h - 1 pixels, which leaves room
			// for the 1-pixel black outline. Example: w = 121 with 5 steps gives 24-pixel columns
			// at x = 1, 25, 49, 73 and 97.
			double widthUnit = (w - 1) / satSteps;
			double heightUnit = (h - 1) / valSteps;
			double satUnit = 1.0d / (SaturationSteps - 1);
			double valUnit = 1.0d / (ValueSteps - 1);

			double sat = 0, left = 1;
			// Aliased edges keep the 1-pixel outlines crisp instead of blurring them across two
			// pixels.
			RenderOptions.SetEdgeMode(this, EdgeMode.Aliased);
			var blackPen = new Pen(Brushes.Black, 1);
			var whitePen = new Pen(Brushes.White, 1);

			// Horizontal layout
			for (int i = 0; i < satSteps; i++)
			{
				// Vertical layout

				double top = 1;
				double vvl = 1;
				colSvHsv.Value = 1;
				int columnSteps = valSteps;
				double hu = heightUnit;
				double vu = valUnit;

				// The exact comparison holds only in the first column, where sat is still the
				// literal 0; every later column has added a positive satUnit.
				if (sat == 0)
				{
					columnSteps = GraySteps;
					hu = (h - 1) / GraySteps;
					vu = 1d / (GraySteps - 1);
				}

				for (int j = 0; j < columnSteps; j++)
				{
					var rect = new Rect(left, top, widthUnit, hu);
					var brush = new SolidColorBrush(colSvHsv.ToColor());
					dc.DrawRectangle(brush, blackPen, rect);

					// Mark where we are, using a nice black/white cross
					if (IsClose(sat, Saturation) && IsClose(vvl, Value))
					{
						var intensity = ColorArgb.FromHsv(colSvHsv).GetIntensity();
						// An outline inset by one pixel marks the cell. It is black on bright
						// colours and white on dark ones, judged by comparing the intensity with
						// 0.5.
						var penToUse = intensity >= 0.5f ? blackPen : whitePen;
						dc.DrawRectangle(null, penToUse, Rect.Inflate(rect, -1, -1));
					}

					top += hu;
					vvl -= vu;
					// Clamped because repeated subtraction can leave vvl slightly below 0 on the
					// last row.
					colSvHsv.Value = Math.Max(0, vvl);
				}

				// Take the next horizon
				left += widthUnit;
				sat += satUnit;

				// Clamped because repeated addition can carry sat slightly past 1 on the last
				// column.
				colSvHsv.Saturation = Math.Min(1.0, sat);
			}
		}

		/// <summary>
		/// Returns true if <param name="value1">value1</param> is extremaly close to the
		/// <param name="value2">value2</param> parameter. This is used for detecting saturation/value
		/// position, which isn't 100% exact.
		/// </summary>
		/// <param name="value1">Value 1</param>
		/// <param name="value2">Value 2</param>
		/// <returns>bool</returns>
		private bool IsClose(double value1, double value2)
		{
			const double threshold = 0.02;

			var dif = Math.Abs(value1 - value2);
			return dif < threshold;
		}

		/// <summary>
		/// Walks the same columns and rows as OnRender and stops at the first cell that contains
		/// the point, then sets that cell's saturation and value. A point in no cell, such as the
		/// 1-pixel margin at the top left, changes nothing. Example: with the defaults on 121 by
		/// 121, (30, 60) lies in column 1 and row 2, which gives Saturation 0.25 and Value 0.5.
		/// </summary>
		protected override void SelectSV(Point position)
		{
			double w = ActualWidth;
			double h = ActualHeight;

			int satSteps = SaturationSteps;
			int valSteps = ValueSteps;

			double widthUnit = (w - 1) / satSteps;
			double heightUnit = (h - 1) / valSteps;
			double satUnit = 1.0d / (SaturationSteps - 1);
			double valUnit = 1.0d / (ValueSteps - 1);

			double sat = 0, left = 1;

			// Horizontal layout
			for (int i = 0; i < satSteps; i++)
			{
				// Vertical layout
				double top = 1;
				double vvl = 1;
				int columnSteps = valSteps;
				double hu = heightUnit;
				double vu = valUnit;

				if (sat == 0)
				{
					columnSteps = GraySteps;
					hu = (h - 1) / GraySteps;
					vu = 1d / (GraySteps - 1);
				}

				for (int j = 0; j < columnSteps; j++)
				{
					var rect = new Rect(left, top, widthUnit, hu);
					if (rect.Contains(position))
					{
						Saturation = sat;
						Value = vvl;
						return;
					}

					top += hu;
					vvl -= vu;
				}

				// Take the next horizon
				left += widthUnit;
				sat += satUnit;
			}
		}
	}
}
