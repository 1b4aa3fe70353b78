/*
 * Calls into the Windows user interface that WPF does not expose: SetMouseCursorPosition puts the
 * mouse cursor on a point given relative to an element.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;

namespace renriTra.Wpf
{
    public static class Interop
    {
        /// <summary>
        /// Moves the mouse cursor to <paramref name="point"/>, given in the coordinates of
        /// <paramref name="relativeTo"/>, which must be shown on screen.
        /// </summary>
        public static void SetMouseCursorPosition(Point point, Visual relativeTo)
        {
            // PointToScreen gives device pixels, the unit the cursor position is set in.
            var screenPoint = relativeTo.PointToScreen(point);
            SetCursorPos((int)Math.Round(screenPoint.X), (int)Math.Round(screenPoint.Y));
        }

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool SetCursorPos(int x, int y);
    }
}
