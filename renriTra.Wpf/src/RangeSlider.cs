/*
 * A slider over a range of whole numbers whose selection runs from SelectionBegin to SelectionEnd;
 * IsDragging tells whether the user is still moving it. RangeSelectionChangedEventArgs copies
 * these three values.
 */
using System.Windows.Controls;

namespace renriTra.Wpf
{
    public class RangeSlider : Control
    {
        public long SelectionBegin { get; set; }
        public long SelectionEnd { get; set; }
        public bool IsDragging { get; protected set; }
    }
}
