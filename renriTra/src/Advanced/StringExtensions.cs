/*
 * String extensions: IsVisible tells whether a string has anything to show.
 */
namespace renriTra.Advanced
{
    public static class StringExtensions
    {
        /// <summary>
        /// True when the string holds at least one character that is not white space; false for
        /// null, empty and white-space-only strings.
        /// </summary>
        public static bool IsVisible(this string value)
        {
            return !string.IsNullOrWhiteSpace(value);
        }
    }
}
