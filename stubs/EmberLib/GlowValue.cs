// Stand-in (replacement) for the outside Ember+ library: Glow's value types (Value, MinMax,
// formula, parameters location) and their mapping to Ember leaves.
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using BerLib;

namespace EmberLib.Glow
{
    /// <summary>
    /// A parameter value: INTEGER, REAL, UTF8String, BOOLEAN or OCTET STRING.
    /// </summary>
    public class GlowValue
    {
        readonly object _value;

        public GlowValue(long value) : this(GlowValueType.Integer, value) { }
        public GlowValue(double value) : this(GlowValueType.Real, value) { }
        public GlowValue(string value) : this(GlowValueType.String, value ?? string.Empty) { }
        public GlowValue(bool value) : this(GlowValueType.Boolean, value) { }
        public GlowValue(byte[] value) : this(GlowValueType.Array, value ?? new byte[0]) { }

        protected GlowValue(int type, object value)
        {
            Type = type;
            _value = value;
        }

        public int Type { get; private set; }

        public long Integer { get { return Type == GlowValueType.Integer ? (long)_value : 0; } }

        public double Real { get { return Type == GlowValueType.Real ? (double)_value : 0.0; } }

        public string String { get { return _value as string; } }

        public bool Boolean { get { return Type == GlowValueType.Boolean && (bool)_value; } }

        public byte[] Octets { get { return _value as byte[]; } }

        /// <summary>
        /// Numbers in the current culture; octets as hex digits.
        /// </summary>
        public override string ToString()
        {
            var octets = Octets;
            if (octets != null)
                return string.Concat(octets.Select(b => b.ToString("X2")));
            return Convert.ToString(_value, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Parses text as a value of the parameter type: integer and enum as INTEGER, real,
        /// string, boolean (true/false or 1/0) and octets (hex digits).
        /// </summary>
        public static bool TryParse(string text, int parameterType, IFormatProvider culture, out GlowValue value)
        {
            value = null;
            if (text == null)
                return false;

            switch (parameterType)
            {
                case GlowParameterType.Integer:
                case GlowParameterType.Enum:
                    long integer;
                    if (long.TryParse(text, NumberStyles.Integer, culture, out integer))
                        value = new GlowValue(integer);
                    break;
                case GlowParameterType.Real:
                    double real;
                    if (double.TryParse(text, NumberStyles.Float, culture, out real))
                        value = new GlowValue(real);
                    break;
                case GlowParameterType.String:
                    value = new GlowValue(text);
                    break;
                case GlowParameterType.Boolean:
                    bool boolean;
                    if (bool.TryParse(text.Trim(), out boolean))
                        value = new GlowValue(boolean);
                    else if (text.Trim() == "1" || text.Trim() == "0")
                        value = new GlowValue(text.Trim() == "1");
                    break;
                case GlowParameterType.Octets:
                    var hex = text.Replace(" ", string.Empty);
                    if (hex.Length % 2 == 0 && hex.All(Uri.IsHexDigit))
                        value = new GlowValue(Enumerable.Range(0, hex.Length / 2).Select(i => System.Convert.ToByte(hex.Substring(2 * i, 2), 16)).ToArray());
                    break;
            }
            return value != null;
        }

        internal EmberNode ToLeaf(BerTag tag)
        {
            switch (Type)
            {
                case GlowValueType.Integer: return new LongEmberLeaf(tag, Integer);
                case GlowValueType.Real: return new RealEmberLeaf(tag, Real);
                case GlowValueType.String: return new StringEmberLeaf(tag, String);
                case GlowValueType.Boolean: return new BooleanEmberLeaf(tag, Boolean);
                case GlowValueType.Array: return new OctetStringEmberLeaf(tag, Octets);
                default: return new NullEmberLeaf(tag);
            }
        }

        /// <summary>
        /// The value held by a leaf, or null for NULL, a missing field or another kind of node.
        /// </summary>
        internal static GlowValue FromLeaf(EmberNode node)
        {
            if (node is IntegerEmberLeaf) return new GlowValue((long)((IntegerEmberLeaf)node).Value);
            if (node is LongEmberLeaf) return new GlowValue(((LongEmberLeaf)node).Value);
            if (node is RealEmberLeaf) return new GlowValue(((RealEmberLeaf)node).Value);
            if (node is StringEmberLeaf) return new GlowValue(((StringEmberLeaf)node).Value);
            if (node is BooleanEmberLeaf) return new GlowValue(((BooleanEmberLeaf)node).Value);
            if (node is OctetStringEmberLeaf) return new GlowValue(((OctetStringEmberLeaf)node).Value);
            return null;
        }
    }

    /// <summary>
    /// A minimum or maximum: INTEGER or REAL.
    /// </summary>
    public class GlowMinMax : GlowValue
    {
        public GlowMinMax(long value) : base(GlowValueType.Integer, value) { }
        public GlowMinMax(double value) : base(GlowValueType.Real, value) { }

        internal static new GlowMinMax FromLeaf(EmberNode node)
        {
            if (node is IntegerEmberLeaf) return new GlowMinMax((long)((IntegerEmberLeaf)node).Value);
            if (node is LongEmberLeaf) return new GlowMinMax(((LongEmberLeaf)node).Value);
            if (node is RealEmberLeaf) return new GlowMinMax(((RealEmberLeaf)node).Value);
            return null;
        }
    }

    /// <summary>
    /// The two directions of a parameter's formula, sent as one string joined by LF.
    /// </summary>
    public class GlowFormulaSource
    {
        public GlowFormulaSource(string providerToConsumer, string consumerToProvider)
        {
            ProviderToConsumer = providerToConsumer;
            ConsumerToProvider = consumerToProvider;
        }

        public string ProviderToConsumer { get; private set; }

        public string ConsumerToProvider { get; private set; }

        internal static GlowFormulaSource Parse(string formula)
        {
            if (formula == null)
                return null;
            var lines = formula.Split('\n');
            return new GlowFormulaSource(lines[0], lines.Length > 1 ? lines[1] : null);
        }

        public override string ToString()
        {
            return ProviderToConsumer + "\n" + ConsumerToProvider;
        }
    }

    public enum GlowParametersLocationKind
    {
        BasePath,
        Inline,
    }

    /// <summary>
    /// Where a matrix's target, source and crosspoint parameters are: a base path, or the number
    /// of a child of the matrix itself (inline).
    /// </summary>
    public class GlowParametersLocation
    {
        public GlowParametersLocation(int[] basePath)
        {
            Kind = GlowParametersLocationKind.BasePath;
            BasePath = basePath;
        }

        public GlowParametersLocation(int inlineMatrixNumber)
        {
            Kind = GlowParametersLocationKind.Inline;
            InlineMatrixNumber = inlineMatrixNumber;
        }

        public GlowParametersLocationKind Kind { get; private set; }

        /// <summary>
        /// Null when the location is inline.
        /// </summary>
        public int[] BasePath { get; private set; }

        /// <summary>
        /// The number of the matrix's child that holds the parameters, when inline.
        /// </summary>
        public int InlineMatrixNumber { get; private set; }

        internal EmberNode ToLeaf(BerTag tag)
        {
            return Kind == GlowParametersLocationKind.BasePath ? (EmberNode)new RelativeOidEmberLeaf(tag, BasePath) : new IntegerEmberLeaf(tag, InlineMatrixNumber);
        }

        internal static GlowParametersLocation FromLeaf(EmberNode node)
        {
            if (node is RelativeOidEmberLeaf) return new GlowParametersLocation(((RelativeOidEmberLeaf)node).Value);
            if (node is IntegerEmberLeaf) return new GlowParametersLocation(((IntegerEmberLeaf)node).Value);
            return null;
        }

        public override string ToString()
        {
            return Kind == GlowParametersLocationKind.BasePath ? string.Join(".", BasePath) : "inline " + InlineMatrixNumber;
        }
    }

    /// <summary>
    /// Typed reads and writes of the leaf fields of a container; setting null removes a field.
    /// </summary>
    static class FieldExtensions
    {
        public static int? GetInteger(this EmberContainer container, BerTag tag)
        {
            var node = container[tag];
            if (node is IntegerEmberLeaf)
                return ((IntegerEmberLeaf)node).Value;
            return null;
        }

        public static string GetString(this EmberContainer container, BerTag tag)
        {
            var leaf = container[tag] as StringEmberLeaf;
            return leaf != null ? leaf.Value : null;
        }

        public static bool? GetBoolean(this EmberContainer container, BerTag tag)
        {
            var leaf = container[tag] as BooleanEmberLeaf;
            return leaf != null ? leaf.Value : (bool?)null;
        }

        public static int[] GetOid(this EmberContainer container, BerTag tag)
        {
            var leaf = container[tag] as RelativeOidEmberLeaf;
            return leaf != null ? leaf.Value : null;
        }

        public static void SetField(this EmberContainer container, BerTag tag, EmberNode node)
        {
            if (node == null)
            {
                container.Remove(tag);
                return;
            }
            node.Tag = tag;
            container.Replace(node);
        }

        public static void SetInteger(this EmberContainer container, BerTag tag, int? value)
        {
            container.SetField(tag, value.HasValue ? new IntegerEmberLeaf(tag, value.Value) : null);
        }

        public static void SetString(this EmberContainer container, BerTag tag, string value)
        {
            container.SetField(tag, value != null ? new StringEmberLeaf(tag, value) : null);
        }

        public static void SetBoolean(this EmberContainer container, BerTag tag, bool? value)
        {
            container.SetField(tag, value.HasValue ? new BooleanEmberLeaf(tag, value.Value) : null);
        }

        public static void SetOid(this EmberContainer container, BerTag tag, int[] value)
        {
            container.SetField(tag, value != null ? new RelativeOidEmberLeaf(tag, value) : null);
        }

        /// <summary>
        /// The SEQUENCE at tag, made and inserted when missing.
        /// </summary>
        public static EmberSequence EnsureSequence(this EmberContainer container, BerTag tag)
        {
            var sequence = container[tag] as EmberSequence;
            if (sequence == null)
            {
                sequence = new EmberSequence(tag);
                container.SetField(tag, sequence);
            }
            return sequence;
        }
    }
}
