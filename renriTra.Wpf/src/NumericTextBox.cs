/*
 * Provides a numeric text box that holds a double Value, kept between Minimum and Maximum. The
 * value is shown as text through an optional converter or a format string. It can be changed by
 * typing, by the arrow and page keys, or by dragging the mouse while the box is unfocused.
 * ReflectValue writes Value into Text whenever Value or FormatString changes, and CommitValue
 * parses Text back into Value when keyboard focus is lost. The _commitValue and _reflectValue
 * flags stop each path from feeding the other while it writes. A bubbling ValueChanged event
 * reports changes unless suspended, and InboundValue uses that suspension to set Value silently.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Globalization;
using System.ComponentModel;

namespace renriTra.Wpf
{
    /// <summary>
    /// A template may supply PART_ValueVisualizer, whose Width is then bound to follow Value within
    /// the range; without it the box still works as plain text.
    /// </summary>
    [TemplatePart(Name = "PART_ValueVisualizer", Type = typeof(FrameworkElement))]
	[DefaultEvent("ValueChanged")]
	public class NumericTextBox : TextBox
	{
		public static readonly DependencyProperty MinimumProperty =
			DependencyProperty.Register(
				"Minimum",
				typeof(double),
				typeof(NumericTextBox),
				new UIPropertyMetadata(double.MinValue, MinimumPropertyChanged));

		public double Minimum
		{
			get { return (double)GetValue(MinimumProperty); }
			set { SetValue(MinimumProperty, value); }
		}

		/// <summary>
		/// Value's coercion only runs when Value itself is set, so raising Minimum above the
		/// current value has to push Value up here. For example, Value 2 and a new Minimum of 5
		/// sets Value to 5, which updates the text and raises ValueChanged.
		/// </summary>
		private static void MinimumPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			NumericTextBox numericTextBox = (NumericTextBox)obj;
			double minimum = (double)e.NewValue;

			if (numericTextBox.Value < minimum)
			{
				numericTextBox.Value = minimum;
			}
		}




		public static readonly DependencyProperty MaximumProperty =
			DependencyProperty.Register(
				"Maximum",
				typeof(double),
				typeof(NumericTextBox),
				new UIPropertyMetadata(double.MaxValue, MaximumPropertyChanged));

		public double Maximum
		{
			get { return (double)GetValue(MaximumProperty); }
			set { SetValue(MaximumProperty, value); }
		}

		/// <summary>
		/// Mirror of MinimumPropertyChanged: lowering Maximum below the current Value pulls Value
		/// down to it.
		/// </summary>
		private static void MaximumPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			NumericTextBox numericTextBox = (NumericTextBox)obj;
			double maximum = (double)e.NewValue;

			if (numericTextBox.Value > maximum)
			{
				numericTextBox.Value = maximum;
			}
		}




		public static readonly DependencyProperty ValueProperty =
			DependencyProperty.Register(
				"Value",
				typeof(double),
				typeof(NumericTextBox),
				new UIPropertyMetadata(0.0, ValuePropertyChanged, CoerceValueProperty));

		public double Value
		{
			get { return (double)GetValue(ValueProperty); }
			set { SetValue(ValueProperty, value); }
		}

		/// <summary>
		/// Runs after coercion, so the text always shows the clamped value; ReflectValue is skipped
		/// while CommitValue is writing, and the event is skipped while suspended.
		/// </summary>
		private static void ValuePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			NumericTextBox numericTextBox = (NumericTextBox)obj;

			// Reflect the current value on the text box.
			numericTextBox.ReflectValue();

			// Raise value changed event.
			numericTextBox.RaiseValueChangedEvent((double)e.NewValue, (double)e.OldValue);
		}

		/// <summary>
		/// Clamps to the current range: with Minimum 0 and Maximum 10, 15 becomes 10 and -3 becomes
		/// 0. If Minimum exceeds Maximum, Minimum wins because Math.Max is applied last.
		/// </summary>
		private static object CoerceValueProperty(DependencyObject obj, object value)
		{
			double currentValue = (double)value;
			NumericTextBox numericTextBox = (NumericTextBox)obj;

			return Math.Max(numericTextBox.Minimum, Math.Min(numericTextBox.Maximum, currentValue));
		}




		/// <summary>
		/// A second entry point for bound values: setting it sets Value without raising
		/// ValueChanged, so an incoming value is not reported as a user change.
		/// </summary>
		public static readonly DependencyProperty InboundValueProperty =
			DependencyProperty.Register(
				"InboundValue",
				typeof(double),
				typeof(NumericTextBox),
				new FrameworkPropertyMetadata(0.0, InboundValuePropertyChanged, CoerceInboundValueProperty));

		public double InboundValue
		{
			get { return (double)GetValue(InboundValueProperty); }
			set { SetValue(InboundValueProperty, value); }
		}

		private static void InboundValuePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			NumericTextBox numericTextBox = (NumericTextBox)obj;

			// Set Value without raising value changed event.
			numericTextBox.SuspendValueChanged();
			// Value still runs its own coercion and ReflectValue, so the text updates;
			// ResumeValueChanged(false) then re-enables the event without raising one.
			numericTextBox.Value = (double)e.NewValue;
			numericTextBox.ResumeValueChanged(false);
		}

		/// <summary>
		/// Same clamping as CoerceValueProperty, so InboundValue itself never holds a value outside
		/// the range.
		/// </summary>
		static private object CoerceInboundValueProperty(DependencyObject obj, object value)
		{
			double currentValue = (double)value;

			NumericTextBox numericTextBox = (NumericTextBox)obj;

			// Coerce the value so it doesn't go over maximum
			currentValue = Math.Min(numericTextBox.Maximum, currentValue);
			// Coerce the value so it doesn't go below minimum
			currentValue = Math.Max(numericTextBox.Minimum, currentValue);

			// return the mutated currentValue 
			return currentValue;
		}




		/// <summary>
		/// Amount added per drag step and per PageUp or PageDown press; the arrow keys also use it
		/// but capped at 1.
		/// </summary>
		public static readonly DependencyProperty DragChangeProperty =
			DependencyProperty.Register(
				"DragChange",
				typeof(double),
				typeof(NumericTextBox),
				new UIPropertyMetadata(1.0));

		public double DragChange
		{
			get { return (double)GetValue(DragChangeProperty); }
			set { SetValue(DragChangeProperty, value); }
		}

		public static readonly DependencyProperty DragSpeedProperty =
			DependencyProperty.Register(
				"DragSpeed",
				typeof(double),
				typeof(NumericTextBox),
				new UIPropertyMetadata(0.8),
				ValidateDragSpeedProperty);

		public double DragSpeed
		{
			get { return (double)GetValue(DragSpeedProperty); }
			set { SetValue(DragSpeedProperty, value); }
		}

		/// <summary>
		/// Accepts only 0 through 1 inclusive, and WPF rejects any other value with an exception. A
		/// higher speed means fewer pixels per drag step.
		/// </summary>
		private static bool ValidateDragSpeedProperty(object value)
		{
			double dragSpeed = (double)value;
			return dragSpeed >= 0 && dragSpeed <= 1;
		}

        /// <summary>
        /// Passed to string.Format with Value as its only argument, so it must refer to {0}; for
        /// example "{0:F2}" shows 3.14159 as 3.14. Changing it re-renders the text at once.
        /// </summary>
        public static readonly DependencyProperty FormatStringProperty =
			DependencyProperty.Register(
				"FormatString",
				typeof(string),
				typeof(NumericTextBox),
				new UIPropertyMetadata("{0}", FormatStringChanged));

		public string FormatString
		{
			get { return (string)GetValue(FormatStringProperty); }
			set { SetValue(FormatStringProperty, value); }
		}

		private static void FormatStringChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			NumericTextBox numericTextBox = (NumericTextBox)obj;
			numericTextBox.ReflectValue();
		}




		/// <summary>
		/// Pixels the pointer must travel from the press point, in any direction, before a press
		/// becomes a drag instead of a click that focuses the box.
		/// </summary>
		public static readonly DependencyProperty DragDetectionDistanceProperty =
			DependencyProperty.Register(
				"DragDetectionDistance",
				typeof(double),
				typeof(NumericTextBox),
				new UIPropertyMetadata(8.0));

		public double DragDetectionDistance
		{
			get { return (double)GetValue(DragDetectionDistanceProperty); }
			set { SetValue(DragDetectionDistanceProperty, value); }
		}




		/// <summary>
		/// When set, Convert produces the displayed text; ConvertBack parses typed text only when
		/// IsValueConverterBidirectional is true, otherwise double.TryParse is used.
		/// </summary>
		public static readonly DependencyProperty ValueConverterProperty =
			DependencyProperty.Register(
				"ValueConverter",
				typeof(IValueConverter),
				typeof(NumericTextBox),
				new UIPropertyMetadata(null));

		public IValueConverter ValueConverter
		{
			get { return (IValueConverter)GetValue(ValueConverterProperty); }
			set { SetValue(ValueConverterProperty, value); }
		}

		public static readonly DependencyProperty ValueConverterParameterProperty =
			DependencyProperty.Register(
				"ValueConverterParameter",
				typeof(object),
				typeof(NumericTextBox),
				new UIPropertyMetadata(null));

		public object ValueConverterParameter
		{
			get { return GetValue(ValueConverterParameterProperty); }
			set { SetValue(ValueConverterParameterProperty, value); }
		}

		/// <summary>
		/// When false, focusing the box replaces the converted text with the raw Value, so the user
		/// edits a plain number.
		/// </summary>
		public static readonly DependencyProperty IsValueConverterBidirectionalProperty =
			DependencyProperty.Register(
				"IsValueConverterBidirectional",
				typeof(bool),
				typeof(NumericTextBox),
				new FrameworkPropertyMetadata(true));

		public bool IsValueConverterBidirectional
		{
			get { return (bool)GetValue(IsValueConverterBidirectionalProperty); }
			set { SetValue(IsValueConverterBidirectionalProperty, value); }
		}




		/// <summary>
		/// Carries both values so handlers can compute the change; after ResumeValueChanged(true)
		/// the two are equal.
		/// </summary>
		public class ValueChangedRoutedEventArgs : RoutedEventArgs
		{
			public ValueChangedRoutedEventArgs(RoutedEvent routedEvent, object source, double newValue, double oldValue)
				: base(routedEvent, source)
			{
				NewValue = newValue;
				OldValue = oldValue;
			}

			public double NewValue { get; private set; }

			public double OldValue { get; private set; }
		}

		public delegate void ValueChangedRoutedEventHandler(object sender, ValueChangedRoutedEventArgs e);

		public static readonly RoutedEvent ValueChangedEvent =
			EventManager.RegisterRoutedEvent(
				"ValueChanged",
				RoutingStrategy.Bubble,
				typeof(ValueChangedRoutedEventHandler),
				typeof(NumericTextBox));

		public event ValueChangedRoutedEventHandler ValueChanged
		{
			add { AddHandler(ValueChangedEvent, value); }
			remove { RemoveHandler(ValueChangedEvent, value); }
		}

		/// <summary>
		/// The single gate for the event: while IsValueChangedSuspended is true nothing is raised
		/// and nothing is queued.
		/// </summary>
		private void RaiseValueChangedEvent(double newValue, double oldValue)
		{
			if (!IsValueChangedSuspended)
			{
				var valueChangedArgs = new ValueChangedRoutedEventArgs(ValueChangedEvent, this, newValue, oldValue);
				RaiseEvent(valueChangedArgs);
			}
		}




        /// <summary>
        /// Decides whether Return is marked handled after focus moves on; when false the key
        /// continues to the base TextBox and to outer handlers.
        /// </summary>
        public static readonly DependencyProperty WantsReturnProperty =
            DependencyProperty.Register(
                "WantsReturn",
                typeof(bool),
                typeof(NumericTextBox),
                new FrameworkPropertyMetadata(false));

        public bool WantsReturn
        {
            get { return (bool)GetValue(WantsReturnProperty); }
            set { SetValue(WantsReturnProperty, value); }
        }




        /// <summary>
        /// A flag, not a counter: one ResumeValueChanged call ends any number of
        /// SuspendValueChanged calls.
        /// </summary>
        public bool IsValueChangedSuspended { get; private set; }

        public void SuspendValueChanged()
        {
            IsValueChangedSuspended = true;
        }

        /// <summary>
        /// Changes made while suspended are not replayed; passing true raises a single event with
        /// Value as both the new and the old value.
        /// </summary>
        public void ResumeValueChanged(bool raiseNow)
        {
            IsValueChangedSuspended = false;

            if (raiseNow)
            {
                RaiseValueChangedEvent(Value, Value);
            }
        }




        static NumericTextBox()
		{
			DefaultStyleKeyProperty.OverrideMetadata(
				typeof(NumericTextBox),
				new FrameworkPropertyMetadata(typeof(NumericTextBox)));
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			AttachVisualTree();
		}

		/// <summary>
		/// _mouseDownPoint is non-null from an unfocused press until release, and _isDragging turns
		/// on once the pointer passes DragDetectionDistance. _previousDragPoint is the origin of
		/// the next step, and _dragStep is the number of pixels per step, fixed when the drag
		/// starts.
		/// </summary>
		bool _isDragging;
		double _dragStep;
		Point _previousDragPoint;
		Point? _mouseDownPoint;

		/// <summary>
		/// Only an unfocused box intercepts the press. It records the point, captures the mouse so
		/// moves and the release still arrive outside the box, and marks the event handled so the
		/// TextBox does not place a caret. A focused box keeps normal text selection.
		/// </summary>
		protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			base.OnPreviewMouseLeftButtonDown(e);

			if (!IsFocused)
			{
				_mouseDownPoint = e.GetPosition(this);
				CaptureMouse();
				e.Handled = true;
			}
		}

		protected override void OnPreviewMouseMove(MouseEventArgs e)
		{
			base.OnPreviewMouseMove(e);

			Point position = e.GetPosition(this);

			if (_isDragging)
			{
				Vector dragOffset = position - _previousDragPoint;
				// Right and up both increase the value because Y grows downward. With _dragStep 8,
				// moving 12 px right and 4 px up gives (12 + 4) / 8 = 2 steps, so Value grows by 2
				// × DragChange. Moves under half a step round to 0 and leave _previousDragPoint
				// alone, so small moves accumulate.
				double dragDelta = Math.Round((dragOffset.X - dragOffset.Y) / _dragStep);

				if (dragDelta != 0)
				{
					Value += dragDelta * DragChange;
					// Moves the origin to the current point, so the rounding remainder of a step
					// is dropped rather than carried.
					_previousDragPoint = position;
				}

				e.Handled = true;
			}
			else if (this._mouseDownPoint != null)
			{
				Vector dragOffset = position - (Point)_mouseDownPoint;

				if (dragOffset.Length >= DragDetectionDistance)
				{
					_isDragging = true;
					_previousDragPoint = position;

					// Compute drag step from drag speed.
					_dragStep = Math.Max(1, (1 - DragSpeed) * 40);

					// Change cursor to indicate dragging.
					Mouse.OverrideCursor = Cursors.SizeAll;
				}

				// Handled even below the threshold, so the TextBox does not act on moves while the
				// press is still undecided.
				e.Handled = true;
			}
		}

		/// <summary>
		/// Ends an interaction begun by an unfocused press. A drag restores the cursor and calls
		/// Interop.SetMouseCursorPosition with the press point. A plain click focuses the box,
		/// which then shows and selects the value for editing.
		/// </summary>
		protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			base.OnPreviewMouseLeftButtonUp(e);

			if (this._mouseDownPoint != null)
			{
				if (_isDragging)
				{
					_isDragging = false;
					Mouse.OverrideCursor = null;
					Interop.SetMouseCursorPosition((Point)_mouseDownPoint, this);
				}
				else
				{
					Focus();
				}

				e.Handled = true;
				_mouseDownPoint = null;
				// Released once the state is reset, so OnLostMouseCapture finds nothing left to end.
				ReleaseMouseCapture();
			}
		}

		/// <summary>
		/// Capture lost while the button is still down, for example by switching windows, ends the
		/// interaction: no release reaches the box then, and later moves must not drag.
		/// </summary>
		protected override void OnLostMouseCapture(MouseEventArgs e)
		{
			base.OnLostMouseCapture(e);

			if (_isDragging)
			{
				_isDragging = false;
				Mouse.OverrideCursor = null;
			}
			_mouseDownPoint = null;
		}

		protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
		{
			base.OnGotKeyboardFocus(e);

			Cursor = Cursors.IBeam;

			// Switches to editable text on focus. Unless a bidirectional converter can parse its
			// own output, the formatted text is replaced by Value.ToString(), so with FormatString
			// "{0:F2}" the text 3.14 becomes 3.14159 while editing.
			if (ValueConverter == null || !IsValueConverterBidirectional)
			{
				_commitValue = false;
				Text = Value.ToString();
				_commitValue = true;
			}

			SelectAll();
		}

		protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
		{
			base.OnLostKeyboardFocus(e);

			// Commit first, then reflect: CommitValue suppresses ReflectValue while it sets Value,
			// so this call redraws the formatted text and also restores it after unparseable
			// input.
			CommitValue();
			ReflectValue();
			// Returns Cursor to its styled or inherited value, undoing the IBeam set on focus.
			ClearValue(CursorProperty);
		}

		/// <summary>
		/// Sets Handled for the keys it uses before calling the base, so the TextBox does not also
		/// move the caret on Up, Down, PageUp or PageDown.
		/// </summary>
		protected override void OnPreviewKeyDown(KeyEventArgs e)
		{
			bool handled = true;

			switch (e.Key)
			{
				case Key.Return:
					MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
					handled = WantsReturn;
					break;
				case Key.Up:
					// Arrow keys step by at most 1: DragChange 0.1 steps by 0.1 and DragChange 5
					// steps by 1, while PageUp would step by 5. Setting Value clamps and reflects
					// immediately.
					Value += Math.Min(1, DragChange);
					break;
				case Key.Down:
					Value -= Math.Min(1, DragChange);
					break;
				case Key.PageUp:
					Value += DragChange;
					break;
				case Key.PageDown:
					Value -= DragChange;
					break;
				default:
					handled = false;
					break;
			}

			e.Handled = handled;
			base.OnPreviewKeyDown(e);
		}

		private void AttachVisualTree()
		{
			// An optional template part. Its Width comes from ValueToRelativeWidthConverter, fed
			// with Value, Minimum, Maximum, the ActualWidth of its first FrameworkElement ancestor
			// and its own Margin, so it updates when any of them changes.
			var valueVisualizer = GetTemplateChild("PART_ValueVisualizer") as FrameworkElement;

 			if (valueVisualizer != null)
			{
				var wb = new MultiBinding() { Converter = new ValueToRelativeWidthConverter() };
				wb.Bindings.Add(new Binding("Value") { RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent) });
				wb.Bindings.Add(new Binding("Minimum") { RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent) });
				wb.Bindings.Add(new Binding("Maximum") { RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent) });
				wb.Bindings.Add(new Binding("ActualWidth") { RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(FrameworkElement), 1) });
                wb.Bindings.Add(new Binding("Margin") { RelativeSource = new RelativeSource(RelativeSourceMode.Self) });
                valueVisualizer.SetBinding(FrameworkElement.WidthProperty, wb);
			}

			// Writes the text for the current Value once the template is applied.
			ReflectValue();
		}

		/// <summary>
		/// When false, CommitValue does nothing; it is cleared only around programmatic writes to
		/// Text.
		/// </summary>
		bool _commitValue = true;

		/// <summary>
		/// Parses Text and on success clamps it and stores it as Value; on failure Value is left
		/// unchanged. ConvertBack exceptions, including a result that cannot be unboxed as double,
		/// count as failure. TryParse uses the current culture, while the converter is given
		/// CurrentUICulture.
		/// </summary>
		private void CommitValue()
		{
			if (_commitValue)
			{
				double value = double.NaN;
				bool success = false;

				if (ValueConverter != null && IsValueConverterBidirectional)
				{
					try
					{
						value = (double)ValueConverter.ConvertBack(Text, typeof(double), ValueConverterParameter, CultureInfo.CurrentUICulture);
						success = true;
					}
					catch (Exception)
					{
					}
				}
				else
				{
					success = double.TryParse(Text, out value);
				}

				if (success)
				{
					value = Math.Max(this.Minimum, Math.Min(this.Maximum, value));

					// Clearing _reflectValue keeps the Value change from rewriting Text
					// mid-commit; ValueChanged is still raised.
					_reflectValue = false;
					Value = value;
					_reflectValue = true;
				}
			}
		}

		/// <summary>
		/// When false, ReflectValue does nothing; CommitValue clears it while setting Value.
		/// </summary>
		bool _reflectValue = true;

		/// <summary>
		/// The converter's text is used if it returns a string. A null or non-string result falls
		/// back to FormatString, and an empty FormatString falls back to Value.ToString().
		/// </summary>
		private void ReflectValue()
		{
			if (_reflectValue)
			{
				string text = null;

				if (ValueConverter != null)
				{
					text = ValueConverter.Convert(Value, typeof(string), ValueConverterParameter, CultureInfo.CurrentUICulture) as string;
				}

				if (text == null)
				{
					if (string.IsNullOrEmpty(FormatString))
					{
						text = Value.ToString();
					}
					else
					{
						text = string.Format(FormatString, Value);
					}
				}

				_commitValue = false;
				Text = text;
				_commitValue = true;
			}
		}
	}
}
