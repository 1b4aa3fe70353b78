/*
 * Converts qualified font size strings to device-independent units, reads the native window handle
 * of an embedded Windows Forms host through reflection, and loads text into WPF rich text boxes or
 * text ranges. The font-size overloads build on each other: the numeric overload rounds and
 * qualifies its input, then parses the result through the string overload. The rich text overloads
 * all funnel into the TextRange version with an encoding, which picks RTF loading or plain
 * insertion from the trimmed text's opening characters.
 */
using System;
using System.Windows;
using System.Windows.Forms.Integration;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Text;
using System.IO;
using renriTra.Advanced;
using renriTra.Advanced.Validation;
using System.Reflection;

namespace renriTra.Wpf
{
    /// <summary>
    /// A class that groups useful wpf extension utilities
    /// </summary>
    public static class WpfUtility
    {
        /// <summary>
        /// Gets the size of the font in Dips from a qualified string, e.g. 0.23cm
        /// See FontSizeConverter
        /// </summary>
        /// <param name="qualifiedFontSize">The input size, qualified, e.g. 0.23cm</param>
        /// <returns>Font size in Dips</returns>
        public static double GetFontSize(string qualifiedFontSize)
        {
            System.Windows.FontSizeConverter converter = new System.Windows.FontSizeConverter();
            // FontSizeConverter parses the unit suffix, so "12pt" becomes 16 DIPs at 96 per inch.
            return (double)converter.ConvertFromInvariantString(qualifiedFontSize);
        }

        /// <summary>
        /// Gets the size of the font for a display from input font size in dips, rounding the font size to 
        /// the nearest pixel, and appending a qualifier such as pt
        /// </summary>
        /// <param name="fontSizeInDips">The input font size in dips</param>
        /// <param name="qualifier">The qualifier to use - pt, pc, cm, mm, in, px</param>
        /// <returns></returns>
        public static double GetFontSize(double fontSizeInDips, string qualifier)
        {
            // Rounds to a whole number before adding the qualifier, so 12.6 with "pt" becomes
            // "13pt", about 17.33 DIPs. Math.Round rounds halves to even, so 12.5 becomes "12pt".
            return GetFontSize(((int)Math.Round(fontSizeInDips)).ToString() + qualifier);
        }

        /// <summary>
        /// Returns the native handle of the host's internal container, or null when that container
        /// cannot be reached.
        /// </summary>
        public static IntPtr? GetWindowsFormsHostHandle(WindowsFormsHost host)
        {
            Validate.Begin().IsNotNull(host, () => host).End();

            // Reads a non-public instance field by name, so the field lookup returns null when no
            // field with that name exists.
            var hostField = typeof(WindowsFormsHost).GetField("_hostContainerInternal", BindingFlags.Instance | BindingFlags.NonPublic);

            if (hostField != null)
            {
                // Checks the container for null, since it can be null even when the field exists.
                var hostContainer = hostField.GetValue(host);

                if (hostContainer != null)
                {
                    // Looks up Handle on the runtime type of the container, not on a type known at
                    // compile time.
                    var handleProperty = hostContainer.GetType().GetProperty("Handle");

                    if (handleProperty != null)
                    {
                        return (IntPtr)handleProperty.GetValue(hostContainer, null);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Loads the rich text formatted string into a rich text viewer, using the encoding
        /// </summary>
        /// <param name="text">The rtf formatted text</param>
        /// <param name="richTextBox">The rich text box to put the rich text in</param>
        /// <param name="encoding">The encoding to use when creating stream data</param>
        public static void LoadRichText(string text, RichTextBox richTextBox, Encoding encoding)
        {
            TextRange textRange = new TextRange(
                                 // TextPointer to the start of content in the RichTextBox.
                                 richTextBox.Document.ContentStart,
                                 // TextPointer to the end of content in the RichTextBox.
                                 richTextBox.Document.ContentEnd
                             );

            // Covers the whole document, so the content is loaded over the entire existing text.
            LoadRichText(text, textRange, encoding);
        }

        /// <summary>
        /// Loads the rich text formatted string into a rich text viewer, using the encoding
        /// </summary>
        /// <param name="text">The rtf formatted text</param>
        /// <param name="richTextBox">The rich text box to put the rich text in</param>
        public static void LoadRichText(string text, RichTextBox richTextBox)
        {
            LoadRichText(text, richTextBox, Encoding.UTF8);
        }

        /// <summary>
        /// Load rich text formatted file into a text range, using the encoding
        /// </summary>
        /// <param name="text">The rtf formatted text</param>
        /// <param name="range">The range</param>
        /// <param name="encoding">The encoding to use when creating stream data</param>
        public static void LoadRichText(string text, TextRange range, Encoding encoding)
        {
            if (text.IsVisible())
            {
                string formattedInput = text.Trim();

                // Only trimmed text starting with "{\rtf", in any letter case, is treated as RTF.
                // Anything else goes to the plain-text branch.
                if (formattedInput.StartsWith("{\\rtf", StringComparison.InvariantCultureIgnoreCase))
                {
                    using (var stream = new MemoryStream())
                    {
                        using (var sw = new StreamWriter(stream))
                        {
                            sw.Write(formattedInput);
                            // Flushes so the written bytes reach the memory stream before it is
                            // rewound and read.
                            sw.Flush();

                            // Rewinds the stream, which the writer left at its end, so Load reads
                            // from the first byte.
                            stream.Seek(0, SeekOrigin.Begin);
                            range.Load(stream, DataFormats.Rtf);
                        }
                    }
                }
                else
                {
                    // Inserts the untrimmed text as a single Run at the start of the range,
                    // leaving any content already in the range in place.
                    new Run(text, range.Start);
                }
            }
            else
            {
                // Clears the range whenever IsVisible returns false for the text.
                range.Text = string.Empty;
            }
        }

        /// <summary>
        /// Load rich text formatted file into a text range, using the encoding
        /// </summary>
        /// <param name="text">The rtf formatted text</param>
        /// <param name="range">The range</param>
        public static void LoadRichText(string text, TextRange range)
        {
            LoadRichText(text, range, Encoding.UTF8);
        }
    }
}
