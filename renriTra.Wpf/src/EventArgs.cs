/*
 * The event data types that the date and display mode handlers of delegates.cs take.
 */
using System.Windows;

namespace renriTra.Wpf
{
    public class SelectedDateChangedEventArgs : RoutedEventArgs
    {
    }

    public class SelectedDatesChangedEventArgs : RoutedEventArgs
    {
    }

    public class DisplayModeChangedEventArgs : RoutedEventArgs
    {
    }
}
