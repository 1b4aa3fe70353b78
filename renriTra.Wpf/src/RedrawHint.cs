namespace renriTra.Wpf
{
    /// <summary>
    /// Defines the redraw hints
    /// </summary>
    public enum RedrawHint
    {
        /// <summary>
        /// Redraws only when manual
        /// </summary>
        Manual,

        /// <summary>
        /// Redraws when the vertical offset changes
        /// </summary>
        VerticalOffsetChanged,

        /// <summary>
        /// Redraws when the horizontal offset changes
        /// </summary>
        HorizontalOffsetChanged,

        /// <summary>
        /// Redraws when the width changes
        /// </summary>
        WidthChanged,

        /// <summary>
        /// Redraws when the height changes
        /// </summary>
        HeightChanged,

        /// <summary>
        /// Redraws when the size changes
        /// </summary>
        SizeChanged,

        /// <summary>
        /// Redraws all when the vertical offset jumps by more than the height
        /// </summary>
        VerticalOffsetChangedWrap,

        /// <summary>
        /// Redraws all when the horizontal offset jumps by more than the width
        /// </summary>
        HorizontalOffsetChangedWrap
    }
}
