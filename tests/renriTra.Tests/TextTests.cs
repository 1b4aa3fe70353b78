/*
 * Tests StringConversion, which writes an object's public fields and settable properties as
 * Name=value lines and reads such text back into an object. It also tests StringParser and
 * StringTools. Settings supplies one member for each case: a plain field, properties with a
 * DefaultValue, an ignored member, a list marked XmlAttribute, a geometry value written through
 * its converter, and a getter-only property. Optional callbacks receive each member's name and
 * MemberTypes and can veto it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using renriTra.Base;
using renriTra.Text;
using Xunit;

namespace renriTra.Tests
{
    /// <summary>
    /// Each initializer matches its DefaultValue, so a fresh instance writes only Width, which has
    /// no DefaultValue.
    /// </summary>
    public class Settings
    {
        public int Width = 10;

        [DefaultValue("none")]
        public string Name { get; set; } = "none";

        [DefaultValue(3)]
        public int Count { get; set; } = 3;

        [StringConversion.Ignore]
        public int Secret { get; set; }

        /// <summary>
        /// When this list is null, no line is written for it.
        /// </summary>
        [StringConversion.XmlAttribute]
        public List<int> Values { get; set; }

        public DoublePoint Origin { get; set; }

        /// <summary>
        /// Getter-only, so it is never written.
        /// </summary>
        public int Fixed { get { return 1; } }
    }

    public class TextTests
    {
        [Fact]
        public void StringConversionWritesMembersAndReadsThemBack()
        {
            Settings oSource = new Settings
            {
                Width = 640,
                Name = "a=b" + Environment.NewLine + "c",
                Secret = 7,
                Values = new List<int> { 1, 2 },
                Origin = new DoublePoint(1.5, -2),
            };

            // The '=' and the line break in Name are written as §eq§ and §br§, so each member
            // stays on one line and the first '=' separates name from value.
            string sText = StringConversion.ConvertToString(oSource);

            string[] aLines = sText.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
            Assert.Contains("Width=640", aLines);
            Assert.Contains("Name=a§eq§b§br§c", aLines);
            Assert.Contains("Origin=1.5;-2", aLines);
            // Count equals its default, Secret is ignored and Fixed cannot be set again.
            Assert.DoesNotContain(aLines, s => s.StartsWith("Count=") || s.StartsWith("Secret=") || s.StartsWith("Fixed="));

            // Count is absent from the text; with the third argument true it returns to its
            // DefaultValue 3. Secret keeps 5 because it is ignored on reading as well.
            Settings oTarget = new Settings { Count = 9, Secret = 5 };
            StringConversion.ConvertFromString(oTarget, sText, true);

            Assert.Equal(640, oTarget.Width);
            Assert.Equal(oSource.Name, oTarget.Name);
            Assert.Equal(new[] { 1, 2 }, oTarget.Values);
            Assert.Equal(new DoublePoint(1.5, -2), oTarget.Origin);
            Assert.Equal(3, oTarget.Count);
            Assert.Equal(5, oTarget.Secret);
        }

        [Fact]
        public void StringConversionCallbackVetoesMembersAndBadLinesAreSkipped()
        {
            Settings oSource = new Settings { Width = 1, Name = "n", Values = new List<int>() };
            // The callback returns false to leave a member out.
            string sText = StringConversion.ConvertToString(oSource, (sName, eType) => sName != "Width");
            Assert.DoesNotContain("Width=", sText);
            // A null member marked XmlAttribute writes no line, and the rest is still written.
            Assert.Equal("Width=10", StringConversion.ConvertToString(new Settings(), (sName, eType) => sName != "Origin"));

            Settings oTarget = new Settings();
            // The callback admits only properties, so the field Width keeps 10. The unknown name
            // Nope is skipped, " m " is trimmed, and "(none)" sets Count to 0 rather than its
            // default 3.
            StringConversion.ConvertFromString(oTarget,
                "Width=x" + Environment.NewLine + "Nope=1" + Environment.NewLine + "Name = m " + Environment.NewLine + "Count=(none)",
                false, (sName, eType) => eType == MemberTypes.Property);
            Assert.Equal(10, oTarget.Width);
            Assert.Equal("m", oTarget.Name);
            Assert.Equal(0, oTarget.Count);
        }

        [Fact]
        public void StringParserReadsTokensInCallOrder()
        {
            // The parser keeps one position, and every read consumes from it.
            StringParser oParser = new StringParser("  42,abc; word  rest");

            // ReadInteger(true) skips leading spaces before 42. ReadString(';') consumes the
            // delimiter. ReadString(true) stops at the space after "word" without consuming it,
            // which is why the rest keeps two spaces. At the end, ReadString gives null and
            // ReadRemaining gives "", and Reset returns to the start.
            Assert.Equal(42, oParser.ReadInteger(true));
            oParser.ExpectChar(',', false);
            Assert.Equal("abc", oParser.ReadString(';'));
            Assert.Equal("word", oParser.ReadString(true));
            Assert.Equal("  rest", oParser.ReadRemaining());
            Assert.True(oParser.Eof);
            Assert.Null(oParser.ReadString(';'));
            Assert.Equal("", oParser.ReadRemaining());

            oParser.Reset();
            Assert.Equal('4', oParser.ReadChar(true));
        }

        [Fact]
        public void StringParserReportsParseErrors()
        {
            StringParser oParser = new StringParser("a");
            // A mismatch throws StringParseException, while a non-number for ReadInteger throws
            // FormatException instead.
            StringParseException ex = Assert.Throws<StringParseException>(() => oParser.ExpectChar('b', false));
            Assert.Equal("Unexpected Character!", ex.Message);
            // The mismatched character was consumed, so the next read runs past the end.
            Assert.Throws<StringParseException>(() => oParser.ReadChar(false));
            Assert.Throws<FormatException>(() => new StringParser("x").ReadInteger(true));
        }

        [Fact]
        public void StringToolsSplitCamelCaseAndCutAtNul()
        {
            // A break is inserted only where a lower-case letter is followed by an upper-case one,
            // so a leading capital run stays joined. Null gives "", and TrimZeroString keeps only
            // the text before the first NUL.
            Assert.Equal("Source\r\nName", StringTools.SpaceString("SourceName"));
            Assert.Equal("ABCdef", StringTools.SpaceString("ABCdef"));
            Assert.Equal("", StringTools.SpaceString(null));
            Assert.Equal("ab", StringTools.TrimZeroString("ab\0cd"));
            Assert.Equal("abc", StringTools.TrimZeroString("abc"));
        }
    }
}
