// Stand-in (replacement) for the outside Ember+ library: the Ember tree. Every node is one
// explicitly tagged field: its Tag is the outer tag, its BerTypeNumber the type of the one
// complete TLV the outer tag wraps.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BerLib;

namespace EmberLib
{
    public interface IEmberVisitor<TState, TResult>
    {
        TResult Visit(EmberContainer node, TState state);
        TResult Visit(EmberSet node, TState state);
        TResult Visit(EmberSequence node, TState state);
        TResult Visit(BooleanEmberLeaf node, TState state);
        TResult Visit(IntegerEmberLeaf node, TState state);
        TResult Visit(LongEmberLeaf node, TState state);
        TResult Visit(RealEmberLeaf node, TState state);
        TResult Visit(StringEmberLeaf node, TState state);
        TResult Visit(OctetStringEmberLeaf node, TState state);
        TResult Visit(ObjectIdentifierEmberLeaf node, TState state);
        TResult Visit(RelativeOidEmberLeaf node, TState state);
    }

    public abstract class EmberNode : IEnumerable<EmberNode>
    {
        protected EmberNode(BerTag tag)
        {
            Tag = tag;
        }

        public BerTag Tag { get; internal set; }

        public abstract int BerTypeNumber { get; }

        public abstract TResult Accept<TState, TResult>(IEmberVisitor<TState, TResult> visitor, TState state);

        /// <summary>
        /// Writes the node as one TLV, the outer tag wrapping the typed inner TLV, with definite
        /// lengths.
        /// </summary>
        public void Encode(IBerOutput output)
        {
            var bytes = Encode();
            output.WriteBytes(bytes, 0, bytes.Length);
        }

        internal byte[] Encode()
        {
            var inner = new MemoryStream();
            var isConstructed = this is EmberContainer;
            var typeTag = BerType.IsApplicationDefined(BerTypeNumber)
                ? new BerTag(BerClass.Application, BerTypeNumber & ~BerType.ApplicationFlag)
                : new BerTag(BerClass.Universal, BerTypeNumber);
            BerEncoding.WriteTlv(inner, typeTag, isConstructed, EncodeContents());

            var outer = new MemoryStream();
            BerEncoding.WriteTlv(outer, Tag, true, inner.ToArray());
            return outer.ToArray();
        }

        protected abstract byte[] EncodeContents();

        public virtual IEnumerator<EmberNode> GetEnumerator()
        {
            return Enumerable.Empty<EmberNode>().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public override string ToString()
        {
            return Tag.ToString();
        }
    }

    public class EmberContainer : EmberNode
    {
        readonly List<EmberNode> _children = new List<EmberNode>();
        readonly int _berTypeNumber;

        public EmberContainer(BerTag tag, int berTypeNumber)
            : base(tag)
        {
            _berTypeNumber = berTypeNumber;
        }

        public override int BerTypeNumber
        {
            get { return _berTypeNumber; }
        }

        /// <summary>
        /// The first child with the tag, or null.
        /// </summary>
        public EmberNode this[BerTag tag]
        {
            get { return _children.FirstOrDefault(child => child.Tag == tag); }
        }

        public int Count
        {
            get { return _children.Count; }
        }

        public virtual void Insert(EmberNode node)
        {
            _children.Add(node);
        }

        /// <summary>
        /// Puts the node in place of the child with the same tag, or inserts it in tag order.
        /// </summary>
        internal void Replace(EmberNode node)
        {
            var index = _children.FindIndex(child => child.Tag == node.Tag);
            if (index >= 0)
            {
                _children[index] = node;
                return;
            }

            index = _children.FindIndex(child => child.Tag.Number > node.Tag.Number);
            _children.Insert(index < 0 ? _children.Count : index, node);
        }

        internal void Remove(BerTag tag)
        {
            _children.RemoveAll(child => child.Tag == tag);
        }

        public override IEnumerator<EmberNode> GetEnumerator()
        {
            return _children.GetEnumerator();
        }

        public override TResult Accept<TState, TResult>(IEmberVisitor<TState, TResult> visitor, TState state)
        {
            return visitor.Visit(this, state);
        }

        protected override byte[] EncodeContents()
        {
            var stream = new MemoryStream();
            foreach (var child in _children)
            {
                var bytes = child.Encode();
                stream.Write(bytes, 0, bytes.Length);
            }
            return stream.ToArray();
        }
    }

    public class EmberSet : EmberContainer
    {
        public EmberSet(BerTag tag)
            : base(tag, BerType.Set)
        {
        }

        public override TResult Accept<TState, TResult>(IEmberVisitor<TState, TResult> visitor, TState state)
        {
            return visitor.Visit(this, state);
        }
    }

    public class EmberSequence : EmberContainer
    {
        public EmberSequence(BerTag tag)
            : base(tag, BerType.Sequence)
        {
        }

        public override TResult Accept<TState, TResult>(IEmberVisitor<TState, TResult> visitor, TState state)
        {
            return visitor.Visit(this, state);
        }
    }

    public abstract class EmberLeaf<T> : EmberNode
    {
        protected EmberLeaf(BerTag tag, T value)
            : base(tag)
        {
            Value = value;
        }

        public T Value { get; set; }
    }

    public class BooleanEmberLeaf : EmberLeaf<bool>
    {
        public BooleanEmberLeaf(BerTag tag, bool value) : base(tag, value) { }
        public override int BerTypeNumber { get { return BerType.Boolean; } }
        public override TResult Accept<TState, TResult>(IEmberVisitor<TState, TResult> visitor, TState state) { return visitor.Visit(this, state); }
        protected override byte[] EncodeContents() { return new[] { (byte)(Value ? 0xFF : 0) }; }
    }

    public class IntegerEmberLeaf : EmberLeaf<int>
    {
        public IntegerEmberLeaf(BerTag tag, int value) : base(tag, value) { }
        public override int BerTypeNumber { get { return BerType.Integer; } }
        public override TResult Accept<TState, TResult>(IEmberVisitor<TState, TResult> visitor, TState state) { return visitor.Visit(this, state); }
        protected override byte[] EncodeContents() { return BerEncoding.EncodeInteger(Value); }
    }

    public class LongEmberLeaf : EmberLeaf<long>
    {
        public LongEmberLeaf(BerTag tag, long value) : base(tag, value) { }
        public override int BerTypeNumber { get { return BerType.Integer; } }
        public override TResult Accept<TState, TResult>(IEmberVisitor<TState, TResult> visitor, TState state) { return visitor.Visit(this, state); }
        protected override byte[] EncodeContents() { return BerEncoding.EncodeInteger(Value); }
    }

    public class RealEmberLeaf : EmberLeaf<double>
    {
        public RealEmberLeaf(BerTag tag, double value) : base(tag, value) { }
        public override int BerTypeNumber { get { return BerType.Real; } }
        public override TResult Accept<TState, TResult>(IEmberVisitor<TState, TResult> visitor, TState state) { return visitor.Visit(this, state); }
        protected override byte[] EncodeContents() { return BerEncoding.EncodeReal(Value); }
    }

    public class StringEmberLeaf : EmberLeaf<string>
    {
        public StringEmberLeaf(BerTag tag, string value) : base(tag, value) { }
        public override int BerTypeNumber { get { return BerType.UTF8String; } }
        public override TResult Accept<TState, TResult>(IEmberVisitor<TState, TResult> visitor, TState state) { return visitor.Visit(this, state); }
        protected override byte[] EncodeContents() { return BerEncoding.EncodeString(Value); }
    }

    public class OctetStringEmberLeaf : EmberLeaf<byte[]>
    {
        public OctetStringEmberLeaf(BerTag tag, byte[] value) : base(tag, value) { }
        public override int BerTypeNumber { get { return BerType.OctetString; } }
        public override TResult Accept<TState, TResult>(IEmberVisitor<TState, TResult> visitor, TState state) { return visitor.Visit(this, state); }
        protected override byte[] EncodeContents() { return (byte[])(Value ?? new byte[0]).Clone(); }
    }

    public class ObjectIdentifierEmberLeaf : EmberLeaf<int[]>
    {
        public ObjectIdentifierEmberLeaf(BerTag tag, int[] value) : base(tag, value) { }
        public override int BerTypeNumber { get { return BerType.ObjectIdentifier; } }
        public override TResult Accept<TState, TResult>(IEmberVisitor<TState, TResult> visitor, TState state) { return visitor.Visit(this, state); }
        protected override byte[] EncodeContents() { return BerEncoding.EncodeObjectIdentifier(Value); }
    }

    public class RelativeOidEmberLeaf : EmberLeaf<int[]>
    {
        public RelativeOidEmberLeaf(BerTag tag, int[] value) : base(tag, value) { }
        public override int BerTypeNumber { get { return BerType.RelativeOid; } }
        public override TResult Accept<TState, TResult>(IEmberVisitor<TState, TResult> visitor, TState state) { return visitor.Visit(this, state); }
        protected override byte[] EncodeContents() { return BerEncoding.EncodeRelativeOid(Value); }
    }

    /// <summary>
    /// A NULL field. The visitor has no case for it, so Accept gives the default result.
    /// </summary>
    public class NullEmberLeaf : EmberNode
    {
        public NullEmberLeaf(BerTag tag) : base(tag) { }
        public override int BerTypeNumber { get { return BerType.Null; } }
        public override TResult Accept<TState, TResult>(IEmberVisitor<TState, TResult> visitor, TState state) { return default(TResult); }
        protected override byte[] EncodeContents() { return new byte[0]; }
    }

    /// <summary>
    /// Builds Ember nodes from BER. Application-defined types are made by the factory; a null
    /// factory, or a null result from it, gives a plain EmberContainer.
    /// </summary>
    static class EmberDecoder
    {
        public static EmberNode Decode(byte[] data, ref int position, int end, Func<BerTag, int, EmberContainer> createApplicationType)
        {
            bool isConstructed;
            var tag = BerDecoding.ReadTag(data, ref position, end, out isConstructed);
            if (!isConstructed)
                throw new BerException(string.Format("Field {0} is not explicitly tagged", tag));
            var outerEnd = ContentEnd(data, ref position, end);
            var outerLimit = outerEnd >= 0 ? outerEnd : end;

            var typeTag = BerDecoding.ReadTag(data, ref position, outerLimit, out isConstructed);
            var innerEnd = ContentEnd(data, ref position, outerLimit);
            var innerLimit = innerEnd >= 0 ? innerEnd : outerLimit;
            EmberNode node;
            if (isConstructed)
            {
                EmberContainer container;
                if (typeTag.Class == BerClass.Universal && typeTag.Number == BerType.Set)
                    container = new EmberSet(tag);
                else if (typeTag.Class == BerClass.Universal && typeTag.Number == BerType.Sequence)
                    container = new EmberSequence(tag);
                else if (typeTag.Class == BerClass.Application)
                    container = (createApplicationType != null ? createApplicationType(tag, typeTag.Number) : null)
                                ?? new EmberContainer(tag, BerType.ApplicationFlag | typeTag.Number);
                else
                    throw new BerException(string.Format("Unexpected constructed type {0}", typeTag));

                while (!AtEnd(data, ref position, innerEnd, innerLimit))
                    container.Insert(Decode(data, ref position, innerLimit, createApplicationType));
                node = container;
            }
            else
            {
                if (innerEnd < 0)
                    throw new BerException("Primitive value with indefinite length");
                node = DecodeLeaf(tag, typeTag, data, position, innerEnd - position);
                position = innerEnd;
            }

            if (!AtEnd(data, ref position, outerEnd, outerLimit))
                throw new BerException(string.Format("Field {0} holds more than one value", tag));
            return node;
        }

        /// <summary>
        /// Reads a length and returns where the contents end, or -1 for the indefinite form.
        /// </summary>
        static int ContentEnd(byte[] data, ref int position, int end)
        {
            var length = BerDecoding.ReadLength(data, ref position, end);
            if (length == BerDecoding.IndefiniteLength)
                return -1;
            if (length > end - position)
                throw new BerException("Length exceeds the enclosing data");
            return position + length;
        }

        /// <summary>
        /// True at a definite end, or past the two zero octets that close an indefinite length.
        /// </summary>
        static bool AtEnd(byte[] data, ref int position, int contentEnd, int limit)
        {
            if (contentEnd >= 0)
                return position >= contentEnd;
            if (position + 1 < limit && data[position] == 0 && data[position + 1] == 0)
            {
                position += 2;
                return true;
            }
            if (position >= limit)
                throw new BerException("Unexpected end of data");
            return false;
        }

        static EmberNode DecodeLeaf(BerTag tag, BerTag typeTag, byte[] data, int offset, int length)
        {
            if (typeTag.Class != BerClass.Universal)
                throw new BerException(string.Format("Unexpected primitive type {0}", typeTag));

            switch (typeTag.Number)
            {
                case BerType.Boolean:
                    return new BooleanEmberLeaf(tag, BerDecoding.DecodeBoolean(data, offset, length));
                case BerType.Integer:
                    var value = BerDecoding.DecodeInteger(data, offset, length);
                    return value >= int.MinValue && value <= int.MaxValue
                        ? (EmberNode)new IntegerEmberLeaf(tag, (int)value)
                        : new LongEmberLeaf(tag, value);
                case BerType.OctetString:
                    var bytes = new byte[length];
                    Array.Copy(data, offset, bytes, 0, length);
                    return new OctetStringEmberLeaf(tag, bytes);
                case BerType.Null:
                    if (length != 0)
                        throw new BerException("NULL with contents");
                    return new NullEmberLeaf(tag);
                case BerType.ObjectIdentifier:
                    return new ObjectIdentifierEmberLeaf(tag, BerDecoding.DecodeObjectIdentifier(data, offset, length));
                case BerType.Real:
                    return new RealEmberLeaf(tag, BerDecoding.DecodeReal(data, offset, length));
                case BerType.UTF8String:
                    return new StringEmberLeaf(tag, BerDecoding.DecodeString(data, offset, length));
                case BerType.RelativeOid:
                    return new RelativeOidEmberLeaf(tag, BerDecoding.DecodeRelativeOid(data, offset, length));
                default:
                    throw new BerException(string.Format("Unsupported type {0}", BerDefinitions.GetTypeName(typeTag.Number)));
            }
        }

        /// <summary>
        /// Returns the size of the complete TLV at position, or -1 when more data is needed.
        /// Malformed headers raise BerException.
        /// </summary>
        public static int MeasureTlv(byte[] data, int position, int end)
        {
            var start = position;
            return SkipTlv(data, ref position, end) ? position - start : -1;
        }

        static bool SkipTlv(byte[] data, ref int position, int end)
        {
            bool isConstructed;
            int length;
            try
            {
                BerDecoding.ReadTag(data, ref position, end, out isConstructed);
                length = BerDecoding.ReadLength(data, ref position, end);
            }
            catch (BerException) when (position >= end)
            {
                return false;
            }

            if (length != BerDecoding.IndefiniteLength)
            {
                if (end - position < length)
                    return false;
                position += length;
                return true;
            }

            if (!isConstructed)
                throw new BerException("Primitive value with indefinite length");
            while (true)
            {
                if (end - position < 2)
                    return false;
                if (data[position] == 0 && data[position + 1] == 0)
                {
                    position += 2;
                    return true;
                }
                if (!SkipTlv(data, ref position, end))
                    return false;
            }
        }
    }
}
