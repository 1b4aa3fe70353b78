namespace renriTra.Wpf.ColorPicker
{
    /// <summary>
    /// Defines a color channel i.e. 'part' of a color
    /// </summary>
    public enum ColorChannel
    {
        /// <summary>
        /// Red
        /// </summary>
        Red = 0,

        /// <summary>
        /// Green
        /// </summary>
        Green = 1,

        /// <summary>
        /// Blue
        /// </summary>
        Blue = 2,

        /// <summary>
        /// Alpha
        /// </summary>
        Alpha = 3
    }
}
