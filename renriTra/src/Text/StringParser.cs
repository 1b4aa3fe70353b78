/*
 * Reads tokens from one fixed string through a single cursor that every Read, Skip and Expect
 * method advances, so the order of the calls defines the grammar being parsed. Callers mix
 * ExpectChar, ReadInteger, ReadString and ReadRemaining, and test Eof to stop. Index errors raised
 * while reading are rethrown as StringParseException with the original message.
 */
using System;
using System.Text;

namespace renriTra.Text
{
    public class StringParser
    {
        public StringParser(string sString)
        {
            // Null is refused here, so every later method can index m_sString without a check.
            if (sString == null) throw new ArgumentNullException();

            m_sString = sString;
            m_nIndex = 0;
        }

        public void SkipWhitespace()
        {
            while (m_nIndex < m_sString.Length && Char.IsWhiteSpace(m_sString[m_nIndex]))
            {
                m_nIndex++;
            }
        }

        /// <summary>
        /// Reads a run of decimal digits with no sign. For "  42,7" with whitespace skipped, it
        /// returns 42 and leaves the cursor on the comma. If no digit is found, Int32.Parse gets an
        /// empty string and throws FormatException. A run beyond Int32 range throws
        /// OverflowException. Both are raised outside the try, so neither becomes a
        /// StringParseException.
        /// </summary>
        public int ReadInteger(bool bIgnoreWhitespace)
        {
            StringBuilder sb = new StringBuilder();
            try
            {
                if (bIgnoreWhitespace) SkipWhitespace();

                while (m_nIndex < m_sString.Length && Char.IsDigit(m_sString[m_nIndex]))
                {
                    sb.Append(m_sString[m_nIndex]);
                    m_nIndex++;
                }
            }
            catch (Exception ex)
            {
                throw new StringParseException(ex.Message);
            }
            return Int32.Parse(sb.ToString());
        }

        public char ReadChar(bool bIgnoreWhitespace)
        {
            char chValue;
            try
            {
                if (bIgnoreWhitespace) SkipWhitespace();

                // Past the end of the string, the indexer throws, and the error is reported as
                // StringParseException.
                chValue = m_sString[m_nIndex++];
            }
            catch (Exception ex)
            {
                throw new StringParseException(ex.Message);
            }
            return chValue;
        }

        /// <summary>
        /// The character is consumed even when it does not match.
        /// </summary>
        public void ExpectChar(char chChar, bool bIgnoreWhitespace)
        {
            if (ReadChar(bIgnoreWhitespace) != chChar)
            {
                throw new StringParseException("Unexpected Character!");
            }
        }

        public string ReadString(char chTerminator)
        {
            return ReadString(chTerminator, false);
        }

        /// <summary>
        /// Consumes text up to and including the terminator but returns it without the terminator.
        /// For "a,b" with ',', it returns "a" and leaves the cursor on 'b'. With no terminator, it
        /// returns the rest of the input. Null means the cursor was already at the end, and an
        /// empty string means the terminator came first.
        /// </summary>
        public string ReadString(char chTerminator, bool bSkipWhitespace)
        {
            if (bSkipWhitespace) SkipWhitespace();

            if (Eof)
            {
                return null;
            }
            StringBuilder sb = new StringBuilder();
            try
            {
                while (m_nIndex < m_sString.Length)
                {
                    if (m_sString[m_nIndex] == chTerminator)
                    {
                        m_nIndex++;
                        break;
                    }
                    sb.Append(m_sString[m_nIndex]);
                    m_nIndex++;
                }
            }
            catch (Exception ex)
            {
                throw new StringParseException(ex.Message);
            }
            return sb.ToString();
        }

        public string ReadRemaining()
        {
            try
            {
                // Returns the rest of the input and moves the cursor to the end, so Eof is true
                // afterwards; at the end it returns an empty string.
                string sRemaining = m_sString.Substring(m_nIndex, m_sString.Length - m_nIndex);
                m_nIndex = m_sString.Length;
                return sRemaining;
            }
            catch (Exception ex)
            {
                throw new StringParseException(ex.Message);
            }
        }

        public string ReadString()
        {
            return ReadString(false);
        }

        /// <summary>
        /// Reads one whitespace-delimited word and stops on the whitespace without consuming it.
        /// The next call must set bSkipWhitespace, or it returns an empty string.
        /// </summary>
        public string ReadString(bool bSkipWhitespace)
        {
            if (bSkipWhitespace) SkipWhitespace();

            if (Eof)
            {
                return null;
            }
            StringBuilder sb = new StringBuilder();
            try
            {
                while (m_nIndex < m_sString.Length)
                {
                    if (Char.IsWhiteSpace(m_sString[m_nIndex]))
                    {
                        break;
                    }
                    sb.Append(m_sString[m_nIndex]);
                    m_nIndex++;
                }
            }
            catch (Exception ex)
            {
                throw new StringParseException(ex.Message);
            }
            return sb.ToString();
        }

        public int Index { get { return m_nIndex; } }
        /// <summary>
        /// Rewinds the cursor so the same string can be parsed again from the start.
        /// </summary>
        public void Reset() { m_nIndex = 0; }

        public bool Eof { get { return m_nIndex >= m_sString.Length; } }

        protected string m_sString;
        protected int m_nIndex;
        protected bool m_bIgnoreWhitespace;
    }

    public class StringParseException : Exception
    {
        public StringParseException(string sMessage) : base(sMessage) { }
    }
}
