/*
 * Keeps one SelectedColor dependency property in step with the template parts: an SV plane whose
 * hue is bound to a hue strip, four numeric boxes for alpha, red, green and blue, a hex text box
 * and a preview rectangle. Changes flow outward through ReflectSelectedColor, which pushes HSV
 * values into the strip and plane and ARGB values into the boxes. Each part's change handler
 * writes a new SelectedColor back. Three flags shared by these methods break the loop:
 * _updateSelectedColor mutes the handlers while the parts are being filled, and _reflectHsv or
 * _reflectArgb skip refreshing the side that started the change. Parts are looked up and wired
 * when the template is applied, and any part that is missing is simply left out.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using renriTra.Drawing;

namespace renriTra.Wpf.ColorPicker
{
	[TemplatePart(Name = "PART_CurrentColor", Type = typeof(Rectangle))]
	[TemplatePart(Name = "PART_GreenChannel", Type = typeof(NumericTextBox))]
	[TemplatePart(Name = "PART_BlueChannel", Type = typeof(NumericTextBox))]
	[TemplatePart(Name = "PART_HexPresentation", Type = typeof(TextBox))]
	[TemplatePart(Name = "PART_ColorSVPlane", Type = typeof(ColorSVPlane))]
	[TemplatePart(Name = "PART_ColorHueLine", Type = typeof(ColorHueLine))]
	[TemplatePart(Name = "PART_AlphaChannel", Type = typeof(NumericTextBox))]
	[TemplatePart(Name = "PART_RedChannel", Type = typeof(NumericTextBox))]
	public class ColorPicker : Control
	{
		private ColorSVPlane _svPlane;
		private ColorHueLine _hueLine;
		private NumericTextBox _redText;
		private NumericTextBox _greenText;
		private NumericTextBox _blueText;
		private NumericTextBox _alphaText;
		private TextBox _hex;
		private Rectangle _currentColorRect;

		/// <summary>
		/// Cleared by a handler so that ReflectSelectedColor leaves the hue strip and SV plane
		/// alone while they are the inputs being moved.
		/// </summary>
		private bool _reflectHsv = true;
		/// <summary>
		/// Cleared by a handler so that ReflectSelectedColor leaves the numeric boxes alone while
		/// one of them is being edited.
		/// </summary>
		private bool _reflectArgb = true;
		/// <summary>
		/// False while ReflectSelectedColor writes to the parts, so the ValueChanged and
		/// SelectionChanged events those writes raise do not set SelectedColor again.
		/// </summary>
		private bool _updateSelectedColor = true;

		/// <summary>
		/// Every assignment passes through the coerce callback first; a change then runs
		/// ReflectSelectedColor.
		/// </summary>
		public static readonly DependencyProperty SelectedColorProperty =
			DependencyProperty.Register(
				"SelectedColor",
				typeof(Color),
				typeof(ColorPicker),
				new UIPropertyMetadata(Colors.Black, SelectedColorPropertyChanged, CoerceSelectedColorProperty));

		public static readonly DependencyProperty IsExpandedProperty =
			DependencyProperty.Register(
				"IsExpanded",
				typeof(bool),
				typeof(ColorPicker),
				new UIPropertyMetadata(false));


		public static readonly DependencyProperty IsAlphaEnabledProperty =
			DependencyProperty.Register(
				"IsAlphaEnabled",
				typeof(bool),
				typeof(ColorPicker),
				new UIPropertyMetadata(true));

		public Color SelectedColor
		{
			get { return (Color)GetValue(SelectedColorProperty); }
			set { SetValue(SelectedColorProperty, value); }
		}

		private static void SelectedColorPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			var c = (ColorPicker)obj;
			c.ReflectSelectedColor();
		}

		/// <summary>
		/// Example: with IsAlphaEnabled false, an assigned #80FF0000 is stored as #FFFF0000, and
		/// the alpha box then shows 100%.
		/// </summary>
		private static object CoerceSelectedColorProperty(DependencyObject obj, object value)
		{
			var c = (ColorPicker)obj;
			var val = (Color)value;
			if (!c.IsAlphaEnabled)
			{
				// Alpha is always full, when disabled
				val = Color.FromArgb(255, val.R, val.G, val.B);
			}

			return val;
		}

		public bool IsExpanded
		{
			get { return (bool)GetValue(IsExpandedProperty); }
			set { SetValue(IsExpandedProperty, value); }
		}

		public bool IsAlphaEnabled
		{
			get { return (bool)GetValue(IsAlphaEnabledProperty); }
			set { SetValue(IsAlphaEnabledProperty, value); }
		}

		static ColorPicker()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(ColorPicker), new FrameworkPropertyMetadata(typeof(ColorPicker)));
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			this.AttachVisualTree();
		}

		/// <summary>
		/// Unhooks the handlers from the previous template's parts and drops the references, so
		/// parts of a replaced template no longer drive SelectedColor.
		/// </summary>
		private void DetachVisualTree()
		{
			if (_svPlane != null)
			{
				_svPlane.SelectionChanged -= svPlane_SelectionChanged;
			}

			if (_redText != null)
			{
				_redText.ValueChanged -= redText_ValueChanged;
			}

			if (_greenText != null)
			{
				_greenText.ValueChanged -= greenText_ValueChanged;
			}

			if (_blueText != null)
			{
				_blueText.ValueChanged -= blueText_ValueChanged;
			}

			if (_alphaText != null)
			{
				_alphaText.ValueChanged -= alphaText_ValueChanged;
			}

			if (_hex != null)
			{
				_hex.PreviewKeyDown -= hex_PreviewKeyDown;
			}

			_svPlane = null;
			_hueLine = null;
			_redText = null;
			_greenText = null;
			_blueText = null;
			_alphaText = null;
			_hex = null;
			_currentColorRect = null;
		}

		/// <summary>
		/// Detaches first so that re-applying a template never subscribes a handler twice. Each
		/// part is then looked up by name; a part that is absent or of another type becomes null,
		/// and every later use checks for that.
		/// </summary>
		private void AttachVisualTree()
		{
			DetachVisualTree();

			_svPlane = GetTemplateChild("PART_ColorSVPlane") as ColorSVPlane;
			_hueLine = GetTemplateChild("PART_ColorHueLine") as ColorHueLine;

			_redText = GetTemplateChild("PART_RedChannel") as NumericTextBox;
			_greenText = GetTemplateChild("PART_GreenChannel") as NumericTextBox;
			_blueText = GetTemplateChild("PART_BlueChannel") as NumericTextBox;
			_alphaText = GetTemplateChild("PART_AlphaChannel") as NumericTextBox;
			_hex = GetTemplateChild("PART_HexPresentation") as TextBox;
			_currentColorRect = GetTemplateChild("PART_CurrentColor") as Rectangle;

			// Hooks up the visual elements
			if (_svPlane != null)
			{
				_svPlane.SelectionChanged += svPlane_SelectionChanged;

				// Binds the hue slider to this visual element.
				if (_hueLine != null)
				{
					// The plane's HueProperty is not registered to bind two-way by default, so hue
					// flows from the strip into the plane. Each hue change on the plane raises
					// SelectionChanged, which is how moves on the hue strip reach SelectedColor.
					var binding = new Binding("Hue") { Source = _hueLine };
					_svPlane.SetBinding(ColorSVPlane.HueProperty, binding);
				}
			}

			if (_redText != null)
			{
				_redText.ValueChanged += redText_ValueChanged;
			}

			if (_greenText != null)
			{
				_greenText.ValueChanged += greenText_ValueChanged;
			}

			if (_blueText != null)
			{
				_blueText.ValueChanged += blueText_ValueChanged;
			}

			if (_alphaText != null)
			{
				_alphaText.ValueChanged += alphaText_ValueChanged;

				// Setup alpha channel
				_alphaText.FormatString = "{0}%";
				_alphaText.Maximum = 100;
			}

			if (_hex != null)
			{
				// Binds the hexacedical presentation of this color
				var binding = new Binding("SelectedColor");
				// TemplatedParent resolves to this ColorPicker because the part lives in its
				// template. TwoWay lets typed text be parsed back into SelectedColor through the
				// converter.
				binding.RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent);
				binding.Converter = new ColorToStringConverter();
				binding.Mode = BindingMode.TwoWay;

				_hex.SetBinding(TextBox.TextProperty, binding);
				_hex.PreviewKeyDown += hex_PreviewKeyDown;
			}

			if (_currentColorRect != null)
			{
				// Binds the current color of the SelectedColor property.
				var binding = new Binding("SelectedColor");
				binding.RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent);
				binding.Converter = new ColorToSolidBrushConverter();
				_currentColorRect.SetBinding(Rectangle.FillProperty, binding);
			}

			// Fills the newly found parts with the current colour, because SelectedColor may have
			// been set before the template was applied.
			ReflectSelectedColor();
		}

		/// <summary>
		/// Enter moves focus onward. A TextBox Text binding updates its source when focus is lost
		/// by default, so this commits the typed hex value.
		/// </summary>
		private void hex_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
				e.Handled = true;
			}
		}

		/// <summary>
		/// The flag stays cleared for the whole body, so the handlers ignore the events that these
		/// assignments raise. Setting _hueLine.Hue also updates the plane's Hue through the
		/// binding, and the SelectionChanged that follows is ignored in the same way.
		/// </summary>
		private void ReflectSelectedColor()
		{
			var col = SelectedColor.ToArgb();

			_updateSelectedColor = false;

			// Changes the shown color (not the selected color)
			if (_reflectHsv)
			{
				var hsv = ColorHsv.FromRgb(col);

				// Changes the SelectedHue of the hue slider
				if (_hueLine != null)
					_hueLine.Hue = hsv.Hue;

				// Changes the selected saturation/value values of the SV-plane
				if (_svPlane != null)
				{
					_svPlane.Saturation = hsv.Saturation;
					_svPlane.Value = hsv.Value;
				}
			}

			if (_reflectArgb)
			{
				// Changes the alpha channel 
				if (_alphaText != null)
					_alphaText.Value = Math.Round(col.A * 100.0 / 0xFF);
				// Changes the red channel 
				if (_redText != null)
					_redText.Value = col.R;
				// Changes the green channel 
				if (_greenText != null)
					_greenText.Value = col.G;
				// Changes the blue channel 
				if (_blueText != null)
					_blueText.Value = col.B;
			}

			_updateSelectedColor = true;
		}

		/// <summary>
		/// Alpha does not affect hue, saturation or value, so both reflect flags are cleared and
		/// the new colour is pushed back to no part.
		/// </summary>
		private void alphaText_ValueChanged(object sender, NumericTextBox.ValueChangedRoutedEventArgs e)
		{
			var current = SelectedColor;
			if (_updateSelectedColor)
			{
				_reflectArgb = false;
				_reflectHsv = false;
				// Example: 50% gives 50 * 255 / 100 = 127.5, which the default to-even rounding of
				// Math.Round makes 128. The box's Maximum of 100 keeps the result within a byte.
				var alpha = Math.Round(e.NewValue * 0xFF / 100.0);
				SelectedColor = Color.FromArgb((byte)alpha, current.R, current.G, current.B);
				_reflectArgb = true;
				_reflectHsv = true;
			}
		}

		/// <summary>
		/// Only ARGB reflection is turned off, so the edited box keeps its text while the hue strip
		/// and plane move to the HSV of the new colour. The green and blue handlers follow the same
		/// pattern.
		/// </summary>
		private void redText_ValueChanged(object sender, NumericTextBox.ValueChangedRoutedEventArgs e)
		{
			var current = SelectedColor;
			if (_updateSelectedColor)
			{
				_reflectArgb = false;
				SelectedColor = Color.FromArgb(current.A, (byte)e.NewValue, current.G, current.B);
				_reflectArgb = true;
			}
		}

		private void greenText_ValueChanged(object sender, NumericTextBox.ValueChangedRoutedEventArgs e)
		{
			var current = SelectedColor;
			if (_updateSelectedColor)
			{
				_reflectArgb = false;
				SelectedColor = Color.FromArgb(current.A, current.R, (byte)e.NewValue, current.B);
				_reflectArgb = true;
			}
		}

		private void blueText_ValueChanged(object sender, NumericTextBox.ValueChangedRoutedEventArgs e)
		{
			var current = SelectedColor;
			if (_updateSelectedColor)
			{
				_reflectArgb = false;
				SelectedColor = Color.FromArgb(current.A, current.R, current.G, (byte)e.NewValue);
				_reflectArgb = true;
			}
		}

		/// <summary>
		/// Runs for every hue, saturation or value change on the plane, including hue changes that
		/// arrive from the strip. The event's HSV values become RGB, and the current alpha is kept.
		/// HSV reflection is off so the strip and marker are not reset from values recomputed from
		/// the byte channels, while the boxes still refresh.
		/// </summary>
		private void svPlane_SelectionChanged(object sender, ColorSVPlane.SelectionChangedRoutedEventArgs e)
		{
			var col = ColorHsv.FromHsv(e.Hue, e.Saturation, e.Value).ToColor();
			var current = SelectedColor;

			if (_updateSelectedColor)
			{
				_reflectHsv = false;
				SelectedColor = Color.FromArgb(current.A, col.R, col.G, col.B);
				_reflectHsv = true;
			}
		}
	}
}
