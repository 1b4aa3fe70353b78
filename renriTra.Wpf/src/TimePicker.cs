/*
 * A time-of-day picker control whose template supplies hour, minute and second NumericTextBox
 * parts. Value holds a full DateTime and TimeSpanValue mirrors its time of day. A change to either
 * property flows to the other and into the parts, and edits in the parts are written back into
 * Value with its date kept. Three boolean flags break the resulting loops: each update path clears
 * one while it writes, so the change does not bounce back to where it came from. Every change to
 * Value raises the bubbling ValueChanged routed event with the old and new values.
 */
using System.Windows;
using System.Windows.Input;

namespace renriTra.Wpf {
    [TemplatePart(Name = "PART_Minute", Type = typeof(NumericTextBox))]
    [TemplatePart(Name = "PART_Hour", Type = typeof(NumericTextBox))]
    [TemplatePart(Name = "PART_Second", Type = typeof(NumericTextBox))]
    public class TimePicker : System.Windows.Controls.Control {
        public TimePicker() {
        }

        #region Fields
        /// <summary>
        /// Parts found in the current template. Any of them may be null; a missing part shows
        /// nothing and adds zero to the committed time.
        /// </summary>
        NumericTextBox _hourPart;
        NumericTextBox _minutePart;
        NumericTextBox _secondPart;

        #endregion

        #region Static Ctor

        static TimePicker() {
            // DateTime.Now is evaluated once, when the type is initialized, so every instance
            // starts at that same moment. TimeSpanValue defaults to zero on its own and only
            // follows Value after Value changes.
            ValueProperty = DependencyProperty.Register(
                "Value",
                typeof(System.DateTime),
                typeof(TimePicker),
                new UIPropertyMetadata(System.DateTime.Now, new PropertyChangedCallback(ValuePropertyChanged)));

            TimeSpanValueProperty = DependencyProperty.Register(
                "TimeSpanValue",
                typeof(System.TimeSpan),
                typeof(TimePicker),
                new UIPropertyMetadata(
                    System.TimeSpan.Zero,
                    new PropertyChangedCallback(TimeSpanValuePropertyChanged),
                    new CoerceValueCallback(CoerceTimeSpanValueProperty)));

            ValueChangedEvent = EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble, typeof(ValueChangedRoutedEventHandler), typeof(TimePicker));

            // Points the default style key at this type so WPF applies the theme style for it,
            // whose template is where the PART_ elements are looked up.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(TimePicker), new FrameworkPropertyMetadata(typeof(TimePicker)));
        }

        #endregion

        #region Properties

        #region Value

        /// <summary>
        /// Value依存プロパティ
        /// </summary>
        public static readonly DependencyProperty ValueProperty;

        /// <summary>
        /// Value CLRプロパティ
        /// </summary>      
        public System.DateTime Value {
            get { return (System.DateTime)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Value更新時に呼ばれるハンドラ
        /// </summary>
        private static void ValuePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e) {
            var owner = (TimePicker)obj;
            var val = (System.DateTime)e.NewValue;

            // CommitValue clears this flag, so a change that came from the parts is not written
            // back into them.
            if (owner._reflectValueChanged) {
                owner.ReflectValue();
            }
            // TimeSpanValuePropertyChanged clears this flag, so a Value change it caused does not
            // reassign TimeSpanValue. Otherwise the time of day is taken out: a Value at 14:30:05
            // gives 14:30:05.
            if (owner._reflectTimeSpanValue) {
                owner.TimeSpanValue = val - val.Date;
            }

            // The event is raised for every change to Value, whichever path caused it.
            owner.RaiseValueChangedEvent(val, (System.DateTime)e.OldValue);
        }

        #endregion

        #region TimeSpanValue

        /// <summary>
        /// TimeSpanValue依存プロパティ
        /// </summary>
        public static readonly DependencyProperty TimeSpanValueProperty;

        /// <summary>
        /// TimeSpanValue CLRプロパティ
        /// </summary>      
        public System.TimeSpan TimeSpanValue {
            get { return (System.TimeSpan)GetValue(TimeSpanValueProperty); }
            set { SetValue(TimeSpanValueProperty, value); }
        }

        /// <summary>
        /// TimeSpanValue更新時に呼ばれるハンドラ
        /// </summary>
        private static void TimeSpanValuePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e) {
            var owner = (TimePicker)obj;

            // Setting Value runs ValuePropertyChanged synchronously inside this block, so the flag
            // is off only for that call. The new span is added to midnight of the current date, so
            // a span of a day or more, or a negative span, moves Value onto another date.
            owner._reflectTimeSpanValue = false;
            owner.Value = owner.Value.Date + (System.TimeSpan)e.NewValue;
            owner._reflectTimeSpanValue = true;
        }

        /// <summary>
        /// TimeSpanValue値更新時に呼ばれ、値の調整を行うハンドラ
        /// </summary>
        private static object CoerceTimeSpanValueProperty(DependencyObject obj, object value) {
            // The value is returned unchanged, so no range is enforced here.
            var val = (System.TimeSpan)value;
            return val;
        }

        #endregion

        /// <summary>
        /// Each flag stays true except while the code path that clears it is writing a value.
        /// </summary>
        bool _reflectValueChanged = true;
        bool _handlePartValueChanged = true;
        bool _reflectTimeSpanValue = true;

        #endregion

        #region Events

        #region ValueChangedEvent

        public static readonly RoutedEvent ValueChangedEvent;

        public event ValueChangedRoutedEventHandler ValueChanged {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        private void RaiseValueChangedEvent(System.DateTime newValue, System.DateTime oldValue) {
            var args = new ValueChangedRoutedEventArgs(ValueChangedEvent, this, newValue, oldValue);
            RaiseEvent(args);
        }

        public class ValueChangedRoutedEventArgs : RoutedEventArgs {
            public System.DateTime NewValue { get; set; }
            public System.DateTime OldValue { get; set; }

            public ValueChangedRoutedEventArgs(RoutedEvent routedEvent, object source, System.DateTime newValue, System.DateTime oldValue)
                : base(routedEvent, source) {
                this.NewValue = newValue;
                this.OldValue = oldValue;
            }
        }

        public delegate void ValueChangedRoutedEventHandler(object sender, ValueChangedRoutedEventArgs e);

        #endregion

        #endregion

        #region Methods

        public override void OnApplyTemplate() {
            base.OnApplyTemplate();
            // This runs again whenever a new template is applied, so the parts are rebound each
            // time.
            AttachToVisualTree();
        }

        private void AttachToVisualTree() {
            // Unhooking first keeps handlers from being attached twice and releases the parts of a
            // replaced template.
            DetachFromVisualTree();
            _hourPart = GetTemplateChild("PART_Hour") as NumericTextBox;
            _minutePart = GetTemplateChild("PART_Minute") as NumericTextBox;
            _secondPart = GetTemplateChild("PART_Second") as NumericTextBox;
            if (_hourPart != null) {
                // These ranges match what the DateTime constructor in CommitValue accepts for
                // hours, minutes and seconds.
                _hourPart.Minimum = 0;
                _hourPart.Maximum = 23;
                _hourPart.ValueChanged += part_ValueChanged;
                _hourPart.PreviewTextInput += part_PreviewTextInput;
            }
            if (_minutePart != null) {
                _minutePart.Minimum = 0;
                _minutePart.Maximum = 59;
                _minutePart.ValueChanged += part_ValueChanged;
                _minutePart.PreviewTextInput += part_PreviewTextInput;
            }
            if (_secondPart != null) {
                _secondPart.Minimum = 0;
                _secondPart.Maximum = 59;
                _secondPart.ValueChanged += part_ValueChanged;
                _secondPart.PreviewTextInput += part_PreviewTextInput;
            }
            // Shows the current Value in the newly bound parts.
            ReflectValue();
        }

        private void DetachFromVisualTree() {
            if (_hourPart != null) {
                _hourPart.ValueChanged -= part_ValueChanged;
                _hourPart.PreviewTextInput -= part_PreviewTextInput;
            }
            if (_minutePart != null) {
                _minutePart.ValueChanged -= part_ValueChanged;
                _minutePart.PreviewTextInput -= part_PreviewTextInput;
            }
            if (_secondPart != null) {
                _secondPart.ValueChanged -= part_ValueChanged;
                _secondPart.PreviewTextInput -= part_PreviewTextInput;
            }
        }

        void part_ValueChanged(object sender, NumericTextBox.ValueChangedRoutedEventArgs e) {
            // False while ReflectValue pushes Value into the parts, so those changes made in code
            // are not committed back.
            if (_handlePartValueChanged) {
                CommitValue();
            }
        }

        void part_PreviewTextInput(object sender, TextCompositionEventArgs e) {
            // Typing the current culture's time separator, such as a colon, moves focus to the
            // next field, and the character is swallowed instead of entering the box.
            if (e.Text == System.Globalization.CultureInfo.CurrentUICulture.DateTimeFormat.TimeSeparator) {
                ((FrameworkElement)sender).MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                e.Handled = true;
            }
        }

        private void CommitValue() {
            var val = this.Value;
            _reflectValueChanged = false;
            // Year, month and day come from the current Value and the time from the parts, so any
            // sub-second part of Value is dropped; a missing part counts as zero.
            this.Value = new System.DateTime(val.Year, val.Month, val.Day, HourValue, MinuteValue, SecondValue);
            _reflectValueChanged = true;
        }

        private void ReflectValue() {
            // Setting each part fires its ValueChanged. The flag keeps part_ValueChanged from
            // calling CommitValue halfway through, while only some parts are updated.
            _handlePartValueChanged = false;
            if (_hourPart != null) {
                _hourPart.Value = this.Value.Hour;
            }
            if (_minutePart != null) {
                _minutePart.Value = this.Value.Minute;
            }
            if (_secondPart != null) {
                _secondPart.Value = this.Value.Second;
            }
            _handlePartValueChanged = true;
        }

        private int HourValue {
            get {
                if (_hourPart == null) {
                    return 0;
                }
                return (int)_hourPart.Value;
            }
        }

        private int MinuteValue {
            get {
                if (_minutePart == null) {
                    return 0;
                }
                return (int)_minutePart.Value;
            }
        }

        private int SecondValue {
            get {
                if (_secondPart == null) {
                    return 0;
                }
                return (int)_secondPart.Value;
            }
        }

        #endregion
    }
}
