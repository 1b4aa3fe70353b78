/*
 * Extends the numeric box with a Color and a ColorChannel, defaulting to black and the red
 * channel. It has its own default style key, so a theme can style it apart from NumericTextBox.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace renriTra.Wpf.ColorPicker
{
    public class ColorChannelTextBox : NumericTextBox
    {
        static ColorChannelTextBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(ColorChannelTextBox),
                new FrameworkPropertyMetadata(typeof(ColorChannelTextBox)));
        }

        /// <summary>
        /// No change callbacks are registered, so setting Color or ColorChannel does not by itself
        /// change Value or the text.
        /// </summary>
        public static readonly DependencyProperty ColorProperty =
            DependencyProperty.Register(
                "Color",
                typeof(Color),
                typeof(ColorChannelTextBox),
                new UIPropertyMetadata(Colors.Black));

        public Color Color
        {
            get { return (Color)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        public static readonly DependencyProperty ColorChannelProperty =
            DependencyProperty.Register(
                "ColorChannel",
                typeof(ColorChannel),
                typeof(ColorChannelTextBox),
                new UIPropertyMetadata(ColorChannel.Red));

        public ColorChannel ColorChannel
        {
            get { return (ColorChannel)GetValue(ColorChannelProperty); }
            set { SetValue(ColorChannelProperty, value); }
        }
    }
}
