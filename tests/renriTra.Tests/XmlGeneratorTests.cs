/*
 * Tests XmlGenerator, which builds a document under a named root. Enter adds a child and makes it
 * the current parent, and Leave returns to the previous one. NewAttribute and SetXml apply to the
 * element just created. Finish returns the XmlDocument, and refuses if any entered element is
 * still open.
 */
using System;
using renriTra.Xml;
using Xunit;

namespace renriTra.Tests
{
    public class XmlGeneratorTests
    {
        [Fact]
        public void BuildsNestedElementsWithAttributesAndText()
        {
            XmlGenerator oGen = new XmlGenerator("root");
            oGen.NewElement("a", "text", new XmlA("k", 5));
            oGen.Enter("b", new XmlA("x", "y"));
            oGen.NewElement("c");
            // The attribute goes onto c, the element just created, and the later SetXml fills d
            // the same way.
            oGen.NewAttribute("n", "1");
            // Leave returns true when it closes b, so d is placed under root.
            Assert.True(oGen.Leave());
            oGen.NewElement("d");
            oGen.SetXml("<e/>");

            Assert.Equal("<root><a k=\"5\">text</a><b x=\"y\"><c n=\"1\" /></b><d><e /></d></root>",
                oGen.Finish().OuterXml);
        }

        [Fact]
        public void UnclosedTreeIsRefusedAndTheTopCannotBeLeft()
        {
            XmlGenerator oGen = new XmlGenerator("root");
            // Leave at the root returns false, and Finish throws while "open" is still entered.
            Assert.False(oGen.Leave());
            oGen.Enter("open");
            Exception ex = Assert.Throws<Exception>(() => oGen.Finish());
            Assert.Contains("not closed", ex.Message);
        }
    }
}
