// Stand-in (replacement) for the outside Ember+ library: the Glow types. Each is an Ember
// container with an application type; its fields are properties over the container's
// context-tagged children, so a decoded tree and a built one read the same.
using System;
using System.Collections.Generic;
using System.Linq;
using BerLib;

namespace EmberLib.Glow
{
    public abstract class GlowContainer : EmberContainer
    {
        protected GlowContainer(BerTag tag, int glowType)
            : base(tag, BerType.ApplicationFlag | glowType)
        {
        }

        /// <summary>
        /// The Glow items of a SEQUENCE field, or null when the field is missing.
        /// </summary>
        protected IEnumerable<T> GetItems<T>(EmberContainer container, BerTag tag) where T : EmberNode
        {
            var sequence = container != null ? container[tag] as EmberSequence : null;
            return sequence != null ? sequence.OfType<T>() : null;
        }
    }

    /// <summary>
    /// Anything that goes into an element collection: node, parameter, matrix, function or command.
    /// </summary>
    public abstract class GlowElement : GlowContainer
    {
        protected GlowElement(BerTag tag, int glowType)
            : base(tag, glowType)
        {
        }
    }

    public abstract class GlowElementCollectionBase : GlowContainer
    {
        protected GlowElementCollectionBase(BerTag tag, int glowType)
            : base(tag, glowType)
        {
        }

        public IEnumerable<GlowElement> Elements
        {
            get { return this.OfType<GlowElement>(); }
        }

        /// <summary>
        /// Inserts the node as a collection item, tagged [0].
        /// </summary>
        public override void Insert(EmberNode node)
        {
            node.Tag = GlowTags.CollectionItem;
            base.Insert(node);
        }
    }

    public class GlowElementCollection : GlowElementCollectionBase
    {
        public GlowElementCollection(BerTag tag)
            : base(tag, GlowType.ElementCollection)
        {
        }
    }

    public class GlowRootElementCollection : GlowElementCollectionBase
    {
        public GlowRootElementCollection(BerTag tag)
            : base(tag, GlowType.RootElementCollection)
        {
        }

        /// <summary>
        /// An empty collection tagged as a message root.
        /// </summary>
        public static GlowRootElementCollection CreateRoot()
        {
            return new GlowRootElementCollection(GlowTags.Root);
        }
    }

    /// <summary>
    /// An element with a number (nested form) or a path (qualified form), contents and children.
    /// </summary>
    public abstract class GlowContentElement : GlowElement
    {
        static readonly BerTag IdentifierTag = GlowTags.NodeContents.Identifier;
        static readonly BerTag DescriptionTag = GlowTags.NodeContents.Description;

        protected GlowContentElement(BerTag tag, int glowType, bool isQualified)
            : base(tag, glowType)
        {
            IsQualified = isQualified;
        }

        public bool IsQualified { get; private set; }

        /// <summary>
        /// The full path: the own path when qualified, else the parent's path and the number.
        /// </summary>
        public int[] GetFullPath(int[] parentPath)
        {
            if (IsQualified)
                return this.GetOid(GlowTags.Node.Number) ?? new int[0];
            var number = this.GetInteger(GlowTags.Node.Number) ?? 0;
            return parentPath.Concat(new[] { number }).ToArray();
        }

        protected int NumberField
        {
            get { return this.GetInteger(GlowTags.Node.Number) ?? 0; }
            set { this.SetInteger(GlowTags.Node.Number, value); }
        }

        protected int[] PathField
        {
            get { return this.GetOid(GlowTags.QualifiedNode.Path); }
            set { this.SetOid(GlowTags.QualifiedNode.Path, value); }
        }

        /// <summary>
        /// The contents SET, or null.
        /// </summary>
        protected EmberSet Contents
        {
            get { return this[GlowTags.Node.Contents] as EmberSet; }
        }

        protected EmberSet EnsureContents()
        {
            var contents = Contents;
            if (contents == null)
            {
                contents = new EmberSet(GlowTags.Node.Contents);
                this.SetField(contents.Tag, contents);
            }
            return contents;
        }

        protected EmberNode GetContent(BerTag tag)
        {
            var contents = Contents;
            return contents != null ? contents[tag] : null;
        }

        protected void SetContent(BerTag tag, EmberNode node)
        {
            if (node != null || Contents != null)
                EnsureContents().SetField(tag, node);
        }

        protected int? GetContentInteger(BerTag tag)
        {
            var contents = Contents;
            return contents != null ? contents.GetInteger(tag) : null;
        }

        protected void SetContentInteger(BerTag tag, int? value)
        {
            SetContent(tag, value.HasValue ? new IntegerEmberLeaf(tag, value.Value) : null);
        }

        protected string GetContentString(BerTag tag)
        {
            var contents = Contents;
            return contents != null ? contents.GetString(tag) : null;
        }

        protected void SetContentString(BerTag tag, string value)
        {
            SetContent(tag, value != null ? new StringEmberLeaf(tag, value) : null);
        }

        protected bool? GetContentBoolean(BerTag tag)
        {
            var contents = Contents;
            return contents != null ? contents.GetBoolean(tag) : null;
        }

        protected void SetContentBoolean(BerTag tag, bool? value)
        {
            SetContent(tag, value.HasValue ? new BooleanEmberLeaf(tag, value.Value) : null);
        }

        /// <summary>
        /// Identifier and description are contents [0] and [1] in every element type.
        /// </summary>
        public string Identifier
        {
            get { return GetContentString(IdentifierTag); }
            set { SetContentString(IdentifierTag, value); }
        }

        public string Description
        {
            get { return GetContentString(DescriptionTag); }
            set { SetContentString(DescriptionTag, value); }
        }

        /// <summary>
        /// The children collection, or null when the element carries none.
        /// </summary>
        public GlowElementCollection Children
        {
            get { return this[GlowTags.Node.Children] as GlowElementCollection; }
        }

        public GlowElementCollection EnsureChildren()
        {
            var children = Children;
            if (children == null)
            {
                children = new GlowElementCollection(GlowTags.Node.Children);
                this.SetField(children.Tag, children);
            }
            return children;
        }

        /// <summary>
        /// True when a known content field holds another type than the one its definition gives.
        /// </summary>
        public bool HasValidationErrors
        {
            get
            {
                var contents = Contents;
                if (contents == null)
                    return false;
                var expected = ExpectedContentTypes;
                return contents.Any(item => item.Tag.Number < expected.Length
                                             && expected[item.Tag.Number] != 0
                                             && !IsOfType(item, expected[item.Tag.Number]));
            }
        }

        /// <summary>
        /// The BER type of each content field by tag number; 0 for a field that takes several,
        /// Value and MinMax are checked by BerType.Null (any value type).
        /// </summary>
        protected abstract int[] ExpectedContentTypes { get; }

        static bool IsOfType(EmberNode field, int type)
        {
            if (type == BerType.Null)
                return GlowValue.FromLeaf(field) != null || field is NullEmberLeaf;
            return field.BerTypeNumber == type;
        }
    }

    public abstract class GlowNodeBase : GlowContentElement
    {
        static readonly int[] ContentTypes = { BerType.UTF8String, BerType.UTF8String, BerType.Boolean, BerType.Boolean, BerType.UTF8String };

        protected GlowNodeBase(BerTag tag, int glowType, bool isQualified)
            : base(tag, glowType, isQualified)
        {
        }

        public bool? IsRoot
        {
            get { return GetContentBoolean(GlowTags.NodeContents.IsRoot); }
            set { SetContentBoolean(GlowTags.NodeContents.IsRoot, value); }
        }

        public bool? IsOnline
        {
            get { return GetContentBoolean(GlowTags.NodeContents.IsOnline); }
            set { SetContentBoolean(GlowTags.NodeContents.IsOnline, value); }
        }

        protected override int[] ExpectedContentTypes
        {
            get { return ContentTypes; }
        }
    }

    public class GlowNode : GlowNodeBase
    {
        public GlowNode(int number)
            : this(GlowTags.CollectionItem)
        {
            Number = number;
        }

        internal GlowNode(BerTag tag)
            : base(tag, GlowType.Node, false)
        {
        }

        public int Number
        {
            get { return NumberField; }
            set { NumberField = value; }
        }
    }

    public class GlowQualifiedNode : GlowNodeBase
    {
        public GlowQualifiedNode(int[] path)
            : this(GlowTags.CollectionItem)
        {
            Path = path;
        }

        internal GlowQualifiedNode(BerTag tag)
            : base(tag, GlowType.QualifiedNode, true)
        {
        }

        public int[] Path
        {
            get { return PathField; }
            set { PathField = value; }
        }
    }

    public abstract class GlowParameterBase : GlowContentElement
    {
        static readonly int[] ContentTypes =
        {
            BerType.UTF8String, BerType.UTF8String, BerType.Null, BerType.Null, BerType.Null, BerType.Integer,
            BerType.UTF8String, BerType.UTF8String, BerType.Integer, BerType.Boolean, BerType.UTF8String, BerType.Integer,
            BerType.Null, BerType.Integer, BerType.Integer, BerType.ApplicationFlag | GlowType.StringIntegerCollection,
            BerType.ApplicationFlag | GlowType.StreamDescription, BerType.UTF8String,
        };

        protected GlowParameterBase(BerTag tag, int glowType, bool isQualified)
            : base(tag, glowType, isQualified)
        {
        }

        public GlowValue Value
        {
            get { return GlowValue.FromLeaf(GetContent(GlowTags.ParameterContents.Value)); }
            set { SetContent(GlowTags.ParameterContents.Value, value != null ? value.ToLeaf(GlowTags.ParameterContents.Value) : null); }
        }

        public GlowMinMax Minimum
        {
            get { return GlowMinMax.FromLeaf(GetContent(GlowTags.ParameterContents.Minimum)); }
            set { SetContent(GlowTags.ParameterContents.Minimum, value != null ? value.ToLeaf(GlowTags.ParameterContents.Minimum) : null); }
        }

        public GlowMinMax Maximum
        {
            get { return GlowMinMax.FromLeaf(GetContent(GlowTags.ParameterContents.Maximum)); }
            set { SetContent(GlowTags.ParameterContents.Maximum, value != null ? value.ToLeaf(GlowTags.ParameterContents.Maximum) : null); }
        }

        public int? Access
        {
            get { return GetContentInteger(GlowTags.ParameterContents.Access); }
            set { SetContentInteger(GlowTags.ParameterContents.Access, value); }
        }

        /// <summary>
        /// Write or ReadWrite access.
        /// </summary>
        public bool IsWriteable
        {
            get
            {
                var access = Access ?? ParameterAccess.Read;
                return access == ParameterAccess.Write || access == ParameterAccess.ReadWrite;
            }
        }

        public string Format
        {
            get { return GetContentString(GlowTags.ParameterContents.Format); }
            set { SetContentString(GlowTags.ParameterContents.Format, value); }
        }

        /// <summary>
        /// The enumeration's entries, one a line.
        /// </summary>
        public string Enumeration
        {
            get { return GetContentString(GlowTags.ParameterContents.Enumeration); }
            set { SetContentString(GlowTags.ParameterContents.Enumeration, value); }
        }

        public GlowStringIntegerCollection EnumMap
        {
            get { return GetContent(GlowTags.ParameterContents.EnumMap) as GlowStringIntegerCollection; }
            set { SetContent(GlowTags.ParameterContents.EnumMap, value); }
        }

        public bool HasEnumeration
        {
            get { return EnumMap != null || Enumeration != null; }
        }

        /// <summary>
        /// The enumMap's pairs, or else the enumeration's lines numbered from 0; empty when
        /// there is neither.
        /// </summary>
        public IEnumerable<KeyValuePair<string, int>> GetEnumeration()
        {
            var enumMap = EnumMap;
            if (enumMap != null)
                return enumMap.Pairs.Select(pair => new KeyValuePair<string, int>(pair.EntryString, pair.EntryInteger));

            var enumeration = Enumeration;
            if (enumeration != null)
                return enumeration.Split('\n').Select((line, index) => new KeyValuePair<string, int>(line, index));

            return Enumerable.Empty<KeyValuePair<string, int>>();
        }

        public int? Factor
        {
            get { return GetContentInteger(GlowTags.ParameterContents.Factor); }
            set { SetContentInteger(GlowTags.ParameterContents.Factor, value); }
        }

        /// <summary>
        /// Both directions joined by LF, as sent.
        /// </summary>
        public string Formula
        {
            get { return GetContentString(GlowTags.ParameterContents.Formula); }
            set { SetContentString(GlowTags.ParameterContents.Formula, value); }
        }

        public GlowFormulaSource GetFormula()
        {
            return GlowFormulaSource.Parse(Formula);
        }

        public void SetFormula(GlowFormulaSource formula)
        {
            Formula = formula != null ? formula.ToString() : null;
        }

        public int? Step
        {
            get { return GetContentInteger(GlowTags.ParameterContents.Step); }
            set { SetContentInteger(GlowTags.ParameterContents.Step, value); }
        }

        public GlowValue Default
        {
            get { return GlowValue.FromLeaf(GetContent(GlowTags.ParameterContents.Default)); }
            set { SetContent(GlowTags.ParameterContents.Default, value != null ? value.ToLeaf(GlowTags.ParameterContents.Default) : null); }
        }

        public int? Type
        {
            get { return GetContentInteger(GlowTags.ParameterContents.Type); }
            set { SetContentInteger(GlowTags.ParameterContents.Type, value); }
        }

        /// <summary>
        /// The type field; without it Enum when an enumeration is given, else the type of the
        /// value, minimum or maximum; null when none tells.
        /// </summary>
        public int? EffectiveParameterType
        {
            get
            {
                var type = Type;
                if (type != null)
                    return type;
                if (HasEnumeration)
                    return GlowParameterType.Enum;
                var sample = Value ?? Minimum ?? Maximum;
                if (sample != null)
                    return sample.Type;
                return null;
            }
        }

        public int? StreamIdentifier
        {
            get { return GetContentInteger(GlowTags.ParameterContents.StreamIdentifier); }
            set { SetContentInteger(GlowTags.ParameterContents.StreamIdentifier, value); }
        }

        /// <summary>
        /// The stream descriptor field as received; a well-formed one is a GlowStreamDescription.
        /// </summary>
        public EmberNode StreamDescriptor
        {
            get { return GetContent(GlowTags.ParameterContents.StreamDescriptor); }
            set { SetContent(GlowTags.ParameterContents.StreamDescriptor, value); }
        }

        protected override int[] ExpectedContentTypes
        {
            get { return ContentTypes; }
        }
    }

    public class GlowParameter : GlowParameterBase
    {
        public GlowParameter(int number)
            : this(GlowTags.CollectionItem)
        {
            Number = number;
        }

        internal GlowParameter(BerTag tag)
            : base(tag, GlowType.Parameter, false)
        {
        }

        public int Number
        {
            get { return NumberField; }
            set { NumberField = value; }
        }
    }

    public class GlowQualifiedParameter : GlowParameterBase
    {
        public GlowQualifiedParameter(int[] path)
            : this(GlowTags.CollectionItem)
        {
            Path = path;
        }

        internal GlowQualifiedParameter(BerTag tag)
            : base(tag, GlowType.QualifiedParameter, true)
        {
        }

        public int[] Path
        {
            get { return PathField; }
            set { PathField = value; }
        }
    }

    public abstract class GlowMatrixBase : GlowContentElement
    {
        static readonly int[] ContentTypes =
        {
            BerType.UTF8String, BerType.UTF8String, BerType.Integer, BerType.Integer, BerType.Integer, BerType.Integer,
            BerType.Integer, BerType.Integer, 0, BerType.Integer, BerType.Sequence, BerType.UTF8String,
        };

        protected GlowMatrixBase(BerTag tag, int glowType, bool isQualified)
            : base(tag, glowType, isQualified)
        {
        }

        public int? MatrixType
        {
            get { return GetContentInteger(GlowTags.MatrixContents.Type); }
            set { SetContentInteger(GlowTags.MatrixContents.Type, value); }
        }

        public int? AddressingMode
        {
            get { return GetContentInteger(GlowTags.MatrixContents.AddressingMode); }
            set { SetContentInteger(GlowTags.MatrixContents.AddressingMode, value); }
        }

        public int? TargetCount
        {
            get { return GetContentInteger(GlowTags.MatrixContents.TargetCount); }
            set { SetContentInteger(GlowTags.MatrixContents.TargetCount, value); }
        }

        public int? SourceCount
        {
            get { return GetContentInteger(GlowTags.MatrixContents.SourceCount); }
            set { SetContentInteger(GlowTags.MatrixContents.SourceCount, value); }
        }

        public GlowParametersLocation ParametersLocation
        {
            get { return GlowParametersLocation.FromLeaf(GetContent(GlowTags.MatrixContents.ParametersLocation)); }
            set { SetContent(GlowTags.MatrixContents.ParametersLocation, value != null ? value.ToLeaf(GlowTags.MatrixContents.ParametersLocation) : null); }
        }

        /// <summary>
        /// The labels, or null when the matrix carries none.
        /// </summary>
        public IEnumerable<GlowLabel> TypedLabels
        {
            get { return GetItems<GlowLabel>(Contents, GlowTags.MatrixContents.Labels); }
        }

        public EmberSequence EnsureLabels()
        {
            return EnsureContents().EnsureSequence(GlowTags.MatrixContents.Labels);
        }

        public IEnumerable<GlowTarget> TypedTargets
        {
            get { return GetItems<GlowTarget>(this, GlowTags.Matrix.Targets); }
        }

        public EmberSequence EnsureTargets()
        {
            return this.EnsureSequence(GlowTags.Matrix.Targets);
        }

        public IEnumerable<GlowSource> TypedSources
        {
            get { return GetItems<GlowSource>(this, GlowTags.Matrix.Sources); }
        }

        public EmberSequence EnsureSources()
        {
            return this.EnsureSequence(GlowTags.Matrix.Sources);
        }

        public IEnumerable<GlowConnection> TypedConnections
        {
            get { return GetItems<GlowConnection>(this, GlowTags.Matrix.Connections); }
        }

        public EmberSequence EnsureConnections()
        {
            return this.EnsureSequence(GlowTags.Matrix.Connections);
        }

        protected override int[] ExpectedContentTypes
        {
            get { return ContentTypes; }
        }
    }

    public class GlowMatrix : GlowMatrixBase
    {
        public GlowMatrix(int number)
            : this(GlowTags.CollectionItem)
        {
            Number = number;
        }

        internal GlowMatrix(BerTag tag)
            : base(tag, GlowType.Matrix, false)
        {
        }

        public int Number
        {
            get { return NumberField; }
            set { NumberField = value; }
        }
    }

    public class GlowQualifiedMatrix : GlowMatrixBase
    {
        public GlowQualifiedMatrix(int[] path)
            : this(GlowTags.CollectionItem)
        {
            Path = path;
        }

        internal GlowQualifiedMatrix(BerTag tag)
            : base(tag, GlowType.QualifiedMatrix, true)
        {
        }

        public int[] Path
        {
            get { return PathField; }
            set { PathField = value; }
        }
    }

    public abstract class GlowFunctionBase : GlowContentElement
    {
        static readonly int[] ContentTypes = { BerType.UTF8String, BerType.UTF8String, BerType.Sequence, BerType.Sequence };

        protected GlowFunctionBase(BerTag tag, int glowType, bool isQualified)
            : base(tag, glowType, isQualified)
        {
        }

        /// <summary>
        /// The argument descriptions, or null when the function carries none.
        /// </summary>
        public IEnumerable<GlowTupleItemDescription> TypedArguments
        {
            get { return GetItems<GlowTupleItemDescription>(Contents, GlowTags.FunctionContents.Arguments); }
        }

        public EmberSequence EnsureArguments()
        {
            return EnsureContents().EnsureSequence(GlowTags.FunctionContents.Arguments);
        }

        public IEnumerable<GlowTupleItemDescription> TypedResult
        {
            get { return GetItems<GlowTupleItemDescription>(Contents, GlowTags.FunctionContents.Result); }
        }

        public EmberSequence EnsureResult()
        {
            return EnsureContents().EnsureSequence(GlowTags.FunctionContents.Result);
        }

        protected override int[] ExpectedContentTypes
        {
            get { return ContentTypes; }
        }
    }

    public class GlowFunction : GlowFunctionBase
    {
        public GlowFunction(int number)
            : this(GlowTags.CollectionItem)
        {
            Number = number;
        }

        internal GlowFunction(BerTag tag)
            : base(tag, GlowType.Function, false)
        {
        }

        public int Number
        {
            get { return NumberField; }
            set { NumberField = value; }
        }
    }

    public class GlowQualifiedFunction : GlowFunctionBase
    {
        public GlowQualifiedFunction(int[] path)
            : this(GlowTags.CollectionItem)
        {
            Path = path;
        }

        internal GlowQualifiedFunction(BerTag tag)
            : base(tag, GlowType.QualifiedFunction, true)
        {
        }

        public int[] Path
        {
            get { return PathField; }
            set { PathField = value; }
        }
    }

    public class GlowCommand : GlowElement
    {
        public GlowCommand(int number)
            : this(GlowTags.CollectionItem)
        {
            Number = number;
        }

        internal GlowCommand(BerTag tag)
            : base(tag, GlowType.Command)
        {
        }

        public int Number
        {
            get { return this.GetInteger(GlowTags.Command.Number) ?? 0; }
            set { this.SetInteger(GlowTags.Command.Number, value); }
        }

        public int? DirFieldMask
        {
            get { return this.GetInteger(GlowTags.Command.DirFieldMask); }
            set { this.SetInteger(GlowTags.Command.DirFieldMask, value); }
        }

        public GlowInvocation Invocation
        {
            get { return this[GlowTags.Command.Invocation] as GlowInvocation; }
            set { this.SetField(GlowTags.Command.Invocation, value); }
        }
    }

    /// <summary>
    /// Reads and writes a SEQUENCE of values, each in [0].
    /// </summary>
    static class ValueSequence
    {
        public static GlowValue[] Get(EmberContainer container, BerTag tag)
        {
            var sequence = container[tag] as EmberSequence;
            return sequence != null ? sequence.Select(GlowValue.FromLeaf).ToArray() : null;
        }

        public static void Set(EmberContainer container, BerTag tag, IEnumerable<GlowValue> values)
        {
            EmberSequence sequence = null;
            if (values != null)
            {
                sequence = new EmberSequence(tag);
                foreach (var value in values)
                    sequence.Insert(value != null ? value.ToLeaf(GlowTags.CollectionItem) : new NullEmberLeaf(GlowTags.CollectionItem));
            }
            container.SetField(tag, sequence);
        }
    }

    public class GlowInvocation : GlowContainer
    {
        public GlowInvocation(BerTag tag)
            : base(tag, GlowType.Invocation)
        {
        }

        public int? InvocationId
        {
            get { return this.GetInteger(GlowTags.Invocation.InvocationId); }
            set { this.SetInteger(GlowTags.Invocation.InvocationId, value); }
        }

        public GlowValue[] ArgumentValues
        {
            get { return ValueSequence.Get(this, GlowTags.Invocation.Arguments); }
            set { ValueSequence.Set(this, GlowTags.Invocation.Arguments, value); }
        }
    }

    public class GlowInvocationResult : GlowContainer
    {
        public GlowInvocationResult(BerTag tag)
            : base(tag, GlowType.InvocationResult)
        {
        }

        /// <summary>
        /// A result tagged as a message root.
        /// </summary>
        public static GlowInvocationResult CreateRoot(int invocationId)
        {
            return new GlowInvocationResult(GlowTags.Root) { InvocationId = invocationId };
        }

        public int InvocationId
        {
            get { return this.GetInteger(GlowTags.InvocationResult.InvocationId) ?? 0; }
            set { this.SetInteger(GlowTags.InvocationResult.InvocationId, value); }
        }

        public bool? Success
        {
            get { return this.GetBoolean(GlowTags.InvocationResult.Success); }
            set { this.SetBoolean(GlowTags.InvocationResult.Success, value); }
        }

        public IEnumerable<GlowValue> ResultValues
        {
            get { return ValueSequence.Get(this, GlowTags.InvocationResult.Result); }
            set { ValueSequence.Set(this, GlowTags.InvocationResult.Result, value); }
        }
    }

    public class GlowStreamCollection : GlowContainer
    {
        public GlowStreamCollection(BerTag tag)
            : base(tag, GlowType.StreamCollection)
        {
        }

        public static GlowStreamCollection CreateRoot()
        {
            return new GlowStreamCollection(GlowTags.Root);
        }

        public IEnumerable<GlowStreamEntry> StreamEntries
        {
            get { return this.OfType<GlowStreamEntry>(); }
        }

        public override void Insert(EmberNode node)
        {
            node.Tag = GlowTags.StreamCollection.StreamEntry;
            base.Insert(node);
        }
    }

    public class GlowStreamEntry : GlowContainer
    {
        public GlowStreamEntry(int streamIdentifier, GlowValue streamValue)
            : this(GlowTags.StreamCollection.StreamEntry)
        {
            StreamIdentifier = streamIdentifier;
            StreamValue = streamValue;
        }

        internal GlowStreamEntry(BerTag tag)
            : base(tag, GlowType.StreamEntry)
        {
        }

        public int StreamIdentifier
        {
            get { return this.GetInteger(GlowTags.StreamEntry.StreamIdentifier) ?? 0; }
            set { this.SetInteger(GlowTags.StreamEntry.StreamIdentifier, value); }
        }

        public GlowValue StreamValue
        {
            get { return GlowValue.FromLeaf(this[GlowTags.StreamEntry.StreamValue]); }
            set { this.SetField(GlowTags.StreamEntry.StreamValue, value != null ? value.ToLeaf(GlowTags.StreamEntry.StreamValue) : null); }
        }
    }

    public class GlowStreamDescription : GlowContainer
    {
        public GlowStreamDescription(BerTag tag, int format, int offset)
            : this(tag)
        {
            Format = format;
            Offset = offset;
        }

        internal GlowStreamDescription(BerTag tag)
            : base(tag, GlowType.StreamDescription)
        {
        }

        public int Format
        {
            get { return this.GetInteger(GlowTags.StreamDescription.Format) ?? 0; }
            set { this.SetInteger(GlowTags.StreamDescription.Format, value); }
        }

        public int Offset
        {
            get { return this.GetInteger(GlowTags.StreamDescription.Offset) ?? 0; }
            set { this.SetInteger(GlowTags.StreamDescription.Offset, value); }
        }
    }

    public class GlowStringIntegerCollection : GlowContainer
    {
        public GlowStringIntegerCollection(BerTag tag)
            : base(tag, GlowType.StringIntegerCollection)
        {
        }

        public IEnumerable<GlowStringIntegerPair> Pairs
        {
            get { return this.OfType<GlowStringIntegerPair>(); }
        }
    }

    public class GlowStringIntegerPair : GlowContainer
    {
        public GlowStringIntegerPair(BerTag tag, string entryString, int entryInteger)
            : this(tag)
        {
            EntryString = entryString;
            EntryInteger = entryInteger;
        }

        internal GlowStringIntegerPair(BerTag tag)
            : base(tag, GlowType.StringIntegerPair)
        {
        }

        public string EntryString
        {
            get { return this.GetString(GlowTags.StringIntegerPair.EntryString); }
            set { this.SetString(GlowTags.StringIntegerPair.EntryString, value); }
        }

        public int EntryInteger
        {
            get { return this.GetInteger(GlowTags.StringIntegerPair.EntryInteger) ?? 0; }
            set { this.SetInteger(GlowTags.StringIntegerPair.EntryInteger, value); }
        }
    }

    /// <summary>
    /// A matrix target or source: a number only.
    /// </summary>
    public abstract class GlowSignal : GlowContainer
    {
        protected GlowSignal(BerTag tag, int glowType)
            : base(tag, glowType)
        {
        }

        public int Number
        {
            get { return this.GetInteger(GlowTags.Signal.Number) ?? 0; }
            set { this.SetInteger(GlowTags.Signal.Number, value); }
        }
    }

    public class GlowTarget : GlowSignal
    {
        public GlowTarget(int number)
            : this(GlowTags.CollectionItem)
        {
            Number = number;
        }

        internal GlowTarget(BerTag tag)
            : base(tag, GlowType.Target)
        {
        }
    }

    public class GlowSource : GlowSignal
    {
        public GlowSource(int number)
            : this(GlowTags.CollectionItem)
        {
            Number = number;
        }

        internal GlowSource(BerTag tag)
            : base(tag, GlowType.Source)
        {
        }
    }

    public class GlowConnection : GlowContainer
    {
        public GlowConnection(int target)
            : this(GlowTags.CollectionItem)
        {
            Target = target;
        }

        internal GlowConnection(BerTag tag)
            : base(tag, GlowType.Connection)
        {
        }

        public int Target
        {
            get { return this.GetInteger(GlowTags.Connection.Target) ?? 0; }
            set { this.SetInteger(GlowTags.Connection.Target, value); }
        }

        /// <summary>
        /// The source numbers, or null when the field is missing.
        /// </summary>
        public int[] Sources
        {
            get { return this.GetOid(GlowTags.Connection.Sources); }
            set { this.SetOid(GlowTags.Connection.Sources, value); }
        }

        public int? Operation
        {
            get { return this.GetInteger(GlowTags.Connection.Operation); }
            set { this.SetInteger(GlowTags.Connection.Operation, value); }
        }

        public int? Disposition
        {
            get { return this.GetInteger(GlowTags.Connection.Disposition); }
            set { this.SetInteger(GlowTags.Connection.Disposition, value); }
        }
    }

    public class GlowLabel : GlowContainer
    {
        public GlowLabel()
            : this(GlowTags.CollectionItem)
        {
        }

        internal GlowLabel(BerTag tag)
            : base(tag, GlowType.Label)
        {
        }

        public int[] BasePath
        {
            get { return this.GetOid(GlowTags.Label.BasePath); }
            set { this.SetOid(GlowTags.Label.BasePath, value); }
        }

        public string Description
        {
            get { return this.GetString(GlowTags.Label.Description); }
            set { this.SetString(GlowTags.Label.Description, value); }
        }
    }

    public class GlowTupleItemDescription : GlowContainer
    {
        public GlowTupleItemDescription(int type)
            : this(GlowTags.CollectionItem)
        {
            Type = type;
        }

        internal GlowTupleItemDescription(BerTag tag)
            : base(tag, GlowType.TupleItemDescription)
        {
        }

        public int Type
        {
            get { return this.GetInteger(GlowTags.TupleItemDescription.Type) ?? 0; }
            set { this.SetInteger(GlowTags.TupleItemDescription.Type, value); }
        }

        public string Name
        {
            get { return this.GetString(GlowTags.TupleItemDescription.Name); }
            set { this.SetString(GlowTags.TupleItemDescription.Name, value); }
        }
    }

    /// <summary>
    /// Makes the Glow type for an application type number met while decoding.
    /// </summary>
    static class GlowTypes
    {
        public static EmberContainer Create(BerTag tag, int type)
        {
            switch (type)
            {
                case GlowType.Parameter: return new GlowParameter(tag);
                case GlowType.Command: return new GlowCommand(tag);
                case GlowType.Node: return new GlowNode(tag);
                case GlowType.ElementCollection: return new GlowElementCollection(tag);
                case GlowType.StreamEntry: return new GlowStreamEntry(tag);
                case GlowType.StreamCollection: return new GlowStreamCollection(tag);
                case GlowType.StringIntegerPair: return new GlowStringIntegerPair(tag);
                case GlowType.StringIntegerCollection: return new GlowStringIntegerCollection(tag);
                case GlowType.QualifiedParameter: return new GlowQualifiedParameter(tag);
                case GlowType.QualifiedNode: return new GlowQualifiedNode(tag);
                case GlowType.RootElementCollection: return new GlowRootElementCollection(tag);
                case GlowType.StreamDescription: return new GlowStreamDescription(tag);
                case GlowType.Matrix: return new GlowMatrix(tag);
                case GlowType.Target: return new GlowTarget(tag);
                case GlowType.Source: return new GlowSource(tag);
                case GlowType.Connection: return new GlowConnection(tag);
                case GlowType.QualifiedMatrix: return new GlowQualifiedMatrix(tag);
                case GlowType.Label: return new GlowLabel(tag);
                case GlowType.Function: return new GlowFunction(tag);
                case GlowType.QualifiedFunction: return new GlowQualifiedFunction(tag);
                case GlowType.TupleItemDescription: return new GlowTupleItemDescription(tag);
                case GlowType.Invocation: return new GlowInvocation(tag);
                case GlowType.InvocationResult: return new GlowInvocationResult(tag);
                default: return null;
            }
        }
    }
}
