/*
 * Carries a slider's selection begin, end and dragging flag, copied from the given slider when the
 * args are created, so handlers see those values as they were then.
 */
using System.Windows;

namespace renriTra.Wpf
{
    public class RangeSelectionChangedEventArgs : RoutedEventArgs
    {
        public long SelectionBegin { get; private set; }
        public long SelectionEnd { get; private set; }

        public bool IsDragging { get; private set; }

        internal RangeSelectionChangedEventArgs(RangeSlider slider)
        {
            SelectionBegin = slider.SelectionBegin;
            SelectionEnd = slider.SelectionEnd;
            IsDragging = slider.IsDragging;
        }
    }
}
