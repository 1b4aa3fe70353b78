/*
 * Two string helpers: one breaks camel-case text into lines, the other cuts a string at its first
 * NUL character.
 */
using System.Text;
using System;

namespace renriTra.Text
{
    public static class StringTools
    {
        /// <summary>
        /// Puts a CR LF before each uppercase letter that directly follows a lowercase one, so
        /// "SourceName" becomes "Source" and "Name" on two lines. Runs such as "ABCdef" stay whole,
        /// and null gives an empty string.
        /// </summary>
        public static string SpaceString(string sString)
        {
            if (sString == null)
            {
                return String.Empty;
            }
            StringBuilder sb = new StringBuilder();
            if (sString.Length > 0)
            {
                sb.Append(sString[0]);
            }
            for (int i = 1; i < sString.Length; i++)
            {
                if (Char.IsUpper(sString[i]) && Char.IsLower(sString[i - 1]))
                {
                    sb.Append("\r\n");
                }
                sb.Append(sString[i]);
            }
            return sb.ToString();
        }

        // Removes all characters starting at the first null
        // until the end of the input string
        public static string TrimZeroString(string sString)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in sString)
            {
                if (c == 0)
                {
                    break;
                }
                sb.Append(c);
            }
            return sb.ToString();
        }
    }
}
