// Stand-in (replacement) for the outside Ember+ library: an Ember tree written as XML, with raw
// tags and BER type names (XmlExport) or with Glow's type and field names (GlowXmlExport).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using BerLib;
using EmberLib.Glow;

namespace EmberLib.Xml
{
    public static class XmlExport
    {
        /// <summary>
        /// Each node becomes an element named by its tag ("C1") with its BER type name as the
        /// type attribute; a leaf holds its value as text.
        /// </summary>
        public static void Export(EmberNode node, XmlWriter writer)
        {
            ExportNode(node, writer, (ancestors, child) => child.Tag.ToString(), child => BerDefinitions.GetTypeName(child.BerTypeNumber), new List<EmberNode>());
        }

        /// <param name="getName">Gives the element name from the node's ancestors (the parent
        /// last) and the node.</param>
        internal static void ExportNode(EmberNode node, XmlWriter writer, Func<IList<EmberNode>, EmberNode, string> getName, Func<EmberNode, string> getTypeName, List<EmberNode> ancestors)
        {
            writer.WriteStartElement(getName(ancestors, node));
            writer.WriteAttributeString("type", getTypeName(node));
            if (node is EmberContainer)
            {
                ancestors.Add(node);
                foreach (var child in node)
                    ExportNode(child, writer, getName, getTypeName, ancestors);
                ancestors.RemoveAt(ancestors.Count - 1);
            }
            else
            {
                writer.WriteString(LeafText(node));
            }
            writer.WriteEndElement();
        }

        static string LeafText(EmberNode node)
        {
            if (node is OctetStringEmberLeaf)
                return string.Concat(((OctetStringEmberLeaf)node).Value.Select(b => b.ToString("X2")));
            if (node is RelativeOidEmberLeaf)
                return string.Join(".", ((RelativeOidEmberLeaf)node).Value);
            if (node is ObjectIdentifierEmberLeaf)
                return string.Join(".", ((ObjectIdentifierEmberLeaf)node).Value);
            if (node is RealEmberLeaf)
                return ((RealEmberLeaf)node).Value.ToString("R", CultureInfo.InvariantCulture);
            if (node is BooleanEmberLeaf)
                return ((BooleanEmberLeaf)node).Value ? "true" : "false";
            if (node is IntegerEmberLeaf)
                return ((IntegerEmberLeaf)node).Value.ToString(CultureInfo.InvariantCulture);
            if (node is LongEmberLeaf)
                return ((LongEmberLeaf)node).Value.ToString(CultureInfo.InvariantCulture);
            if (node is StringEmberLeaf)
                return ((StringEmberLeaf)node).Value;
            return string.Empty;
        }
    }
}

namespace EmberLib.Glow.PowerPack.Xml
{
    public static class GlowXmlExport
    {
        static readonly string[] TypeNames =
        {
            "Root", "Parameter", "Command", "Node", "ElementCollection", "StreamEntry", "StreamCollection",
            "StringIntegerPair", "StringIntegerCollection", "QualifiedParameter", "QualifiedNode",
            "RootElementCollection", "StreamDescription", "Matrix", "Target", "Source", "Connection",
            "QualifiedMatrix", "Label", "Function", "QualifiedFunction", "TupleItemDescription",
            "Invocation", "InvocationResult",
        };

        static readonly string[] ElementFields = { "number", "contents", "children", "targets", "sources", "connections" };
        static readonly string[] QualifiedElementFields = { "path", "contents", "children", "targets", "sources", "connections" };

        static readonly Dictionary<int, string[]> FieldNames = new Dictionary<int, string[]>
        {
            { GlowType.Parameter, ElementFields },
            { GlowType.Node, ElementFields },
            { GlowType.Matrix, ElementFields },
            { GlowType.Function, ElementFields },
            { GlowType.QualifiedParameter, QualifiedElementFields },
            { GlowType.QualifiedNode, QualifiedElementFields },
            { GlowType.QualifiedMatrix, QualifiedElementFields },
            { GlowType.QualifiedFunction, QualifiedElementFields },
            { GlowType.Command, new[] { "number", "dirFieldMask", "invocation" } },
            { GlowType.ElementCollection, new[] { "element" } },
            { GlowType.RootElementCollection, new[] { "element" } },
            { GlowType.StreamCollection, new[] { "streamEntry" } },
            { GlowType.StringIntegerCollection, new[] { "entry" } },
            { GlowType.StreamEntry, new[] { "streamIdentifier", "streamValue" } },
            { GlowType.StringIntegerPair, new[] { "entryString", "entryInteger" } },
            { GlowType.StreamDescription, new[] { "format", "offset" } },
            { GlowType.Target, new[] { "number" } },
            { GlowType.Source, new[] { "number" } },
            { GlowType.Connection, new[] { "target", "sources", "operation", "disposition" } },
            { GlowType.Label, new[] { "basePath", "description" } },
            { GlowType.TupleItemDescription, new[] { "type", "name" } },
            { GlowType.Invocation, new[] { "invocationId", "arguments" } },
            { GlowType.InvocationResult, new[] { "invocationId", "success", "result" } },
        };

        static readonly string[] NodeContents = { "identifier", "description", "isRoot", "isOnline", "schemaIdentifiers" };

        static readonly Dictionary<int, string[]> ContentNames = new Dictionary<int, string[]>
        {
            { GlowType.Node, NodeContents },
            { GlowType.QualifiedNode, NodeContents },
            { GlowType.Parameter, ParameterContents() },
            { GlowType.QualifiedParameter, ParameterContents() },
            { GlowType.Matrix, MatrixContents() },
            { GlowType.QualifiedMatrix, MatrixContents() },
            { GlowType.Function, FunctionContents() },
            { GlowType.QualifiedFunction, FunctionContents() },
        };

        static string[] ParameterContents()
        {
            return new[]
            {
                "identifier", "description", "value", "minimum", "maximum", "access", "format", "enumeration",
                "factor", "isOnline", "formula", "step", "default", "type", "streamIdentifier", "enumMap",
                "streamDescriptor", "schemaIdentifiers",
            };
        }

        static string[] MatrixContents()
        {
            return new[]
            {
                "identifier", "description", "type", "addressingMode", "targetCount", "sourceCount",
                "maximumTotalConnects", "maximumConnectsPerTarget", "parametersLocation", "gainParameterNumber",
                "labels", "schemaIdentifiers",
            };
        }

        static string[] FunctionContents()
        {
            return new[] { "identifier", "description", "arguments", "result" };
        }

        /// <summary>
        /// Each node becomes an element named by its Glow field ("contents", "identifier"), or
        /// "item" in a collection, with the Glow type or BER type name as the type attribute.
        /// </summary>
        public static void Export(GlowContainer glow, XmlWriter writer)
        {
            EmberLib.Xml.XmlExport.ExportNode(glow, writer, FieldName, TypeName, new List<EmberNode>());
        }

        static string TypeName(EmberNode node)
        {
            var type = node.BerTypeNumber;
            if (BerType.IsApplicationDefined(type))
            {
                type &= ~BerType.ApplicationFlag;
                if (type < TypeNames.Length)
                    return TypeNames[type];
            }
            return BerDefinitions.GetTypeName(node.BerTypeNumber);
        }

        static string FieldName(IList<EmberNode> ancestors, EmberNode node)
        {
            if (ancestors.Count == 0)
                return "Root";

            // A contents SET takes its field names from the element that holds it.
            string[] names = null;
            var parent = ancestors[ancestors.Count - 1];
            if (BerType.IsApplicationDefined(parent.BerTypeNumber))
                FieldNames.TryGetValue(parent.BerTypeNumber & ~BerType.ApplicationFlag, out names);
            else if (parent is EmberSet && ancestors.Count > 1 && ancestors[ancestors.Count - 2] is GlowContentElement)
                ContentNames.TryGetValue(ancestors[ancestors.Count - 2].BerTypeNumber & ~BerType.ApplicationFlag, out names);

            var number = node.Tag.Number;
            return names != null && number < names.Length ? names[number] : "item";
        }
    }
}
