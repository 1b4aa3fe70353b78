/*
 * Helpers for elements in a visual tree: GetParentWindow finds the window that hosts an element.
 */
using System.Windows;

namespace renriTra.Wpf
{
    public static class VisualExtensions
    {
        /// <summary>
        /// Returns the window that hosts <paramref name="element"/>, or null when it is not in a
        /// window, for example before it is loaded.
        /// </summary>
        public static Window GetParentWindow(DependencyObject element)
        {
            return Window.GetWindow(element);
        }
    }
}
