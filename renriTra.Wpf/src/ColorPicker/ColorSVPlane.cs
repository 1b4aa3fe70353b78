/*
 * Draws a saturation/value square for one hue and turns mouse positions into a Saturation and a
 * Value. Hue, Saturation and Value are clamped dependency properties. A change to any of them
 * redraws the control and raises the bubbling SelectionChanged event with all three current
 * values, so a parent hears mouse picks and hue changes through the same event. Mouse input goes
 * through SelectSV, which is virtual so that a subclass can use a different layout.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using renriTra.Drawing;

namespace renriTra.Wpf.ColorPicker
{
	public class ColorSVPlane : Control
	{
		public static readonly DependencyProperty HueProperty =
			DependencyProperty.Register(
				"Hue",
				typeof(double),
				typeof(ColorSVPlane),
				new UIPropertyMetadata(0.0, HuePropertyChanged, CoerceHueProperty));

		public static readonly DependencyProperty SaturationProperty =
			DependencyProperty.Register(
				"Saturation",
				typeof(double),
				typeof(ColorSVPlane),
				new UIPropertyMetadata(0.0, SaturationPropertyChanged, CoerceSaturationProperty));

		public static readonly DependencyProperty ValueProperty =
			DependencyProperty.Register(
				"Value",
				typeof(double),
				typeof(ColorSVPlane),
				new UIPropertyMetadata(0.0, ValuePropertyChanged, CoerceValueProperty));

		public double Hue
		{
			get { return (double)GetValue(HueProperty); }
			set { SetValue(HueProperty, value); }
		}

		/// <summary>
		/// The new hue comes from e.NewValue, and the other two values are read back from their
		/// properties; the saturation and value callbacks below work the same way.
		/// </summary>
		private static void HuePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			var c = (ColorSVPlane)obj;

			c.InvalidateVisual();
			c.RaiseSelectionChangedEvent((double)e.NewValue, c.Saturation, c.Value);
		}

		/// <summary>
		/// Hue is kept within 0 to 359; the saturation and value coercions below keep their values
		/// within 0 to 1.
		/// </summary>
		private static object CoerceHueProperty(DependencyObject obj, object value)
		{
			var val = (double)value;

			return Math.Min(359d, Math.Max(0d, val));
		}

		public double Saturation
		{
			get { return (double)GetValue(SaturationProperty); }
			set { SetValue(SaturationProperty, value); }
		}

		private static void SaturationPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			var c = (ColorSVPlane)obj;

			c.InvalidateVisual();
			c.RaiseSelectionChangedEvent(c.Hue, (double)e.NewValue, c.Value);
		}

		private static object CoerceSaturationProperty(DependencyObject obj, object value)
		{
			var val = (double)value;

			return Math.Min(1.0d, Math.Max(0d, val));
		}

		public double Value
		{
			get { return (double)GetValue(ValueProperty); }
			set { SetValue(ValueProperty, value); }
		}

		private static void ValuePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			var c = (ColorSVPlane)obj;

			c.InvalidateVisual();
			c.RaiseSelectionChangedEvent(c.Hue, c.Saturation, (double)e.NewValue);
		}

		private static object CoerceValueProperty(DependencyObject obj, object value)
		{
			var val = (double)value;

			return Math.Min(1.0d, Math.Max(0d, val));
		}

		public static readonly RoutedEvent SelectionChangedEvent =
			EventManager.RegisterRoutedEvent(
				"SelectionChanged",
				RoutingStrategy.Bubble,
				typeof(SelectionChangedRoutedEventHandler),
				typeof(ColorSVPlane));

		public event SelectionChangedRoutedEventHandler SelectionChanged
		{
			add { AddHandler(SelectionChangedEvent, value); }
			remove { RemoveHandler(SelectionChangedEvent, value); }
		}

		public class SelectionChangedRoutedEventArgs : RoutedEventArgs
		{
			public double Hue{ get; private set; }
			public double Saturation{ get; private set; }
			public double Value{ get; private set; }

			public SelectionChangedRoutedEventArgs(RoutedEvent routedEvent, object source, double hue, double saturation, double value) :
				base(routedEvent, source)
			{
				Hue = hue;
				Saturation = saturation;
				Value = value;
			}
		}

		public delegate void SelectionChangedRoutedEventHandler(object sender, SelectionChangedRoutedEventArgs e);

		private void RaiseSelectionChangedEvent(double hue, double saturation, double value)
		{
			var args = new SelectionChangedRoutedEventArgs(SelectionChangedEvent, this, hue, saturation, value);
			RaiseEvent(args);
		}

		static ColorSVPlane()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(ColorSVPlane), new FrameworkPropertyMetadata(typeof(ColorSVPlane)));
		}

		/// <summary>
		/// Draws one horizontal line per pixel row. Each line is a left-to-right gradient from
		/// saturation 0 to saturation 1 at that row's value. Value starts at 1 on the top row and
		/// drops by 1/(h - 1) per row. With h = 120 the step is 1/119, so row 119 reaches 0, and
		/// the clamp keeps rounding from going below zero.
		/// </summary>
		protected override void OnRender(DrawingContext dc)
		{
			var w = ActualWidth;
			var h = ActualHeight;

			var start = ColorHsv.FromHsv(Hue, 0.0d, 1.0d);
			var end = ColorHsv.FromHsv(Hue, 1.0d, 1.0d);

			var value = 1.0d;
			var step = 1.0d / (h - 1.0d);

			for (double y = 0; y < h; y++)
			{
				// Create a gradient brush for this stop
				var grad = new LinearGradientBrush(start.ToColor(), end.ToColor(), 0d);

				// Draw this line
				dc.DrawLine(new Pen(grad, 1.0), new Point(0d, y), new Point(w, y));

				// Change the value of each color, to create the gradient effect
				value -= step;
				
				if (value < 0)
					value = 0;
				start.Value = (float)value;
				end.Value = (float)value;
			}

			// The marker's x grows with saturation, and y is flipped so that value 1 is at the
			// top. Example: on a 120 by 120 control, S = 0.5 and V = 1 put it at (60, 0). The
			// white ring and the black ring together keep it visible on any colour.
			var p = new Point(w * Saturation, h - h * Value);

			dc.DrawEllipse(null, new Pen(Brushes.White, 1.0), p, 5, 5);
			dc.DrawEllipse(null, new Pen(Brushes.Black, 1.0), p, 4, 4);
		}

		/// <summary>
		/// Takes all of the finite space it is given and falls back to 120 in any direction that is
		/// unbounded, such as the stacking direction of a StackPanel.
		/// </summary>
		protected override Size MeasureOverride(Size constraint)
		{
			double w;
			if (double.IsInfinity(constraint.Width))
			{
				w = 120;
			}
			else
			{
				w = constraint.Width;
			}

			double h;
			if (double.IsInfinity(constraint.Height))
			{
				h = 120;
			}
			else
			{
				h = constraint.Height;
			}

			return new Size(w, h);
		}

		/// <summary>
		/// Clamps the point into the control, then maps x to saturation and the inverted y to
		/// value. Example: on 120 by 120, (30, 90) gives S = 0.25 and V = 0.25. Saturation is set
		/// before Value, so SelectionChanged can fire twice, and the first event carries the old
		/// value.
		/// </summary>
		protected virtual void SelectSV(Point position)
		{
			double w = ActualWidth;
			double h = ActualHeight;

			position.X = Math.Max(0, Math.Min(w, position.X));
			position.Y = Math.Max(0, Math.Min(h, position.Y));

			Saturation = position.X / w;
			Value = 1d - position.Y / h;
		}

		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonDown(e);

			SelectSV(e.GetPosition(this));

			Focus();
			// Capturing the mouse keeps OnMouseMove and OnMouseLeftButtonUp receiving positions
			// after the pointer leaves the control; SelectSV clamps those positions to the edge.
			CaptureMouse();
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);

			if (IsMouseCaptured)
				SelectSV(e.GetPosition(this));
		}

		protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonUp(e);

			if (IsMouseCaptured)
			{
				SelectSV(e.GetPosition(this));
				ReleaseMouseCapture();
			}
		}
	}
}
