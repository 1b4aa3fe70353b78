namespace renriTra.Wpf
{
    /// <summary>
    /// SelectedDateChangedEventHandler
    /// </summary>
    /// <param name="sender">The sender</param>
    /// <param name="e">Relevant args</param>
    public delegate void SelectedDateChangedEventHandler(object sender, SelectedDateChangedEventArgs e);

    /// <summary>
    /// SelectedDatesChangedEventHandler
    /// </summary>
    /// <param name="sender">The sender</param>
    /// <param name="e">Relevant args</param>
    public delegate void SelectedDatesChangedEventHandler(object sender, SelectedDatesChangedEventArgs e);

    /// <summary>
    /// RangeSelectionChangedEventHandler
    /// </summary>
    /// <param name="sender">The sender</param>
    /// <param name="e">Relevant args</param>
    public delegate void RangeSelectionChangedEventHandler(object sender, RangeSelectionChangedEventArgs e);

    /// <summary>
    /// DisplayModeChangedEventHandler
    /// </summary>
    /// <param name="sender">The sender</param>
    /// <param name="e">Relevant args</param>
    public delegate void DisplayModeChangedEventHandler(object sender, DisplayModeChangedEventArgs e);
}
