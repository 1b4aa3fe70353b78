/*
 * A content control that only exposes two boolean dependency properties, both false by default. It
 * points its default style key at its own type, so a theme style keyed by this type supplies its
 * whole look.
 */
using System.Windows;
using System.Windows.Controls;

namespace renriTra.Wpf
{
    public class ScaleOrScrollBox : ContentControl
    {

        /// <summary>
        /// No change callback is registered for either flag, so setting one has an effect only
        /// through bindings or triggers that read it.
        /// </summary>
        public static readonly DependencyProperty IsScrollBoxProperty =
            DependencyProperty.Register("IsScrollBox", typeof(bool), typeof(ScaleOrScrollBox), new FrameworkPropertyMetadata(false));

        public static readonly DependencyProperty IsScrollingDisabledProperty =
            DependencyProperty.Register("IsScrollingDisabled", typeof(bool), typeof(ScaleOrScrollBox), new FrameworkPropertyMetadata(false));

        static ScaleOrScrollBox()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ScaleOrScrollBox), new FrameworkPropertyMetadata(typeof(ScaleOrScrollBox)));
        }

        public bool IsScrollBox
        {
            get { return (bool)GetValue(IsScrollBoxProperty); }
            set { SetValue(IsScrollBoxProperty, value); }
        }

        public bool IsScrollingDisabled
        {
            get { return (bool)GetValue(IsScrollingDisabledProperty); }
            set { SetValue(IsScrollingDisabledProperty, value); }
        }

    }
}
