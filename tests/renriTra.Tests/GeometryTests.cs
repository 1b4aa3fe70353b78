/*
 * Tests the geometry value types. Each type converts to and from a semicolon-separated list of its
 * components, both through ToString and through its TypeDescriptor converter. This is checked
 * under a comma-decimal culture, so the decimal point must stay a dot. Malformed text and
 * unsupported conversions must throw. Points and vectors combine through operators, and integer
 * and double rectangles intersect, unite and normalize.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Threading;
using renriTra.Base;
using Xunit;

namespace renriTra.Tests
{
    public class GeometryTests
    {
        /// <summary>
        /// Each entry pairs a value with its expected text, with components in constructor order;
        /// rectangles are x;y;width;height.
        /// </summary>
        public static TheoryData<object, string> TextForms = new TheoryData<object, string>
        {
            { new DoublePoint(-1.5, 2), "-1.5;2" },
            { new DoubleSize(3.25, 4), "3.25;4" },
            { new DoubleVector(0.5, -7), "0.5;-7" },
            { new DoubleRect(1.5, 2, 3, 4.75), "1.5;2;3;4.75" },
            { new IntegerPoint(-3, 5), "-3;5" },
            { new IntegerSize(640, 480), "640;480" },
            { new IntegerRect(1, -2, 3, 4), "1;-2;3;4" },
        };

        [Theory, MemberData(nameof(TextForms))]
        public void TypeConvertersWriteAndParseTheSemicolonForm(object oValue, string sText)
        {
            // The culture is saved and restored in finally so later tests on the same thread do
            // not run under de-DE.
            CultureInfo oCulture = Thread.CurrentThread.CurrentCulture;
            // A comma-decimal culture must not change the text form.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                TypeConverter oConverter = TypeDescriptor.GetConverter(oValue.GetType());
                Assert.Equal(sText, oValue.ToString());
                Assert.Equal(sText, oConverter.ConvertToString(oValue));
                // Parsing must give a value equal to the original, so these types compare by
                // component.
                Assert.Equal(oValue, oConverter.ConvertFromString(sText));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = oCulture;
            }
        }

        [Fact]
        public void MalformedTextIsRejected()
        {
            TypeConverter oPoint = TypeDescriptor.GetConverter(typeof(IntegerPoint));
            // Three parts for a point throws ArgumentException. A decimal in an integer point
            // throws FormatException. Converting a DoublePoint through the IntegerPoint converter
            // throws ArgumentException. Converting to int throws NotSupportedException.
            Assert.Throws<ArgumentException>(() => oPoint.ConvertFromString("1;2;3"));
            Assert.Throws<FormatException>(() => oPoint.ConvertFromString("1.5;2"));
            Assert.Throws<ArgumentException>(() => TypeDescriptor.GetConverter(typeof(DoubleRect)).ConvertFromString("1;2;3"));
            Assert.Throws<ArgumentException>(() => oPoint.ConvertTo(new DoublePoint(1, 2), typeof(string)));
            Assert.Throws<NotSupportedException>(() => oPoint.ConvertTo(new IntegerPoint(1, 2), typeof(int)));
        }

        [Fact]
        public void IntegerPointsMoveByIntegerVectors()
        {
            IntegerPoint oA = new IntegerPoint(5, 7);
            // Point minus point gives the vector (3,-3), and adding or subtracting it moves the
            // point to (8,4) or back to (2,10).
            IntegerVector oDelta = oA - new IntegerPoint(2, 10);
            Assert.Equal(3, oDelta.X);
            Assert.Equal(-3, oDelta.Y);
            Assert.Equal(new IntegerPoint(8, 4), oA + oDelta);
            Assert.Equal(new IntegerPoint(2, 10), oA - oDelta);
            // Rounding (2.5,3.5) to (2,4) sends both halves to the even integer.
            Assert.Equal(new IntegerPoint(2, 4), IntegerPoint.Round(new DoublePoint(2.5, 3.5)));
            IntegerVector oSize = (IntegerVector)new IntegerSize(4, 6);
            Assert.Equal(6, oSize.Y);
            // (-3,-4) gives 7 rather than the exact 5, which is the sum of the absolute
            // components, 3+4.
            Assert.Equal(7, new DoubleVector(-3, -4).LengthApproximate);
        }

        [Fact]
        public void RectanglesIntersectUniteAndNormalize()
        {
            IntegerRect oA = new IntegerRect(0, 0, 10, 10);
            IntegerRect oB = new IntegerRect(5, 5, 10, 10);
            // The two squares overlap from 5 to 10 on both axes and together span 0 to 15.
            // Disjoint rectangles intersect to Zero. Normalizing (6,8,-4,-5) moves the origin to
            // (6-4,8-5) and makes the size positive. DoubleRect.Intersect also accepts IntegerRect
            // arguments.
            Assert.Equal(new IntegerRect(5, 5, 5, 5), IntegerRect.Intersect(oA, oB));
            Assert.Equal(new IntegerRect(0, 0, 15, 15), IntegerRect.Union(oA, oB));
            Assert.Equal(IntegerRect.Zero, IntegerRect.Intersect(oA, new IntegerRect(20, 0, 1, 1)));
            Assert.Equal(new IntegerRect(2, 3, 4, 5), IntegerRect.Normalize(new IntegerRect(6, 8, -4, -5)));
            Assert.Equal(new DoubleRect(5, 5, 5, 5), DoubleRect.Intersect(oA, oB));
        }
    }
}
