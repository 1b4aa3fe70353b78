/*
 * Stores and loads values as XML for the Archive base class. Each value becomes a Value element
 * whose container and type attributes record its EType, collections nest one E element per item,
 * and the whole stream sits inside an Archive root element that carries a format version. The
 * constructor picks one mode, writing through an XmlWriter or reading through an XmlReader, and
 * reads must follow the exact order of the writes, since each Read call checks the element name
 * and asserts the recorded type. While reading, a stack of ElementDesc snapshots holds the
 * attributes of each open element, so end tags are matched and self-closing elements are not
 * closed twice. Reference-type, interface and CLR-serializable objects are written once and
 * afterwards referenced by id through the storing and loading tables, and large numeric
 * collections can be gzip-compressed into base64 text when AllowCompression is set.
 */
using System;
using System.IO;
using System.Xml;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using renriTra.Interop;

using System.Runtime.Serialization.Formatters.Binary;
using System.IO.Compression;
using System.Globalization;
using System.Diagnostics.CodeAnalysis;

namespace renriTra.Serialization
{
    /// <summary>
    /// This is a serialization back-end to store the structure in XML format
    /// </summary>
    public class XmlArchive : Archive
    {

        /// <summary>
        /// Snapshot of one open element's name and attributes, taken while the reader still sits on
        /// its start tag; ReadStartElement moves past the tag, after which the attributes can no
        /// longer be read from it.
        /// </summary>
        private struct ElementDesc
        {
            internal string Name;
            internal EType ValueType;
            internal long ObjectID;
            internal string TypeName;
            internal bool IsEmpty;
            internal bool IsZipped;
            internal int ArchiveVersion;

            /// <summary>
            /// Must be called before ReadStartElement, while m_oReader is positioned on the start
            /// element; ReadType reads the container and type attributes from that same node.
            /// </summary>
            internal ElementDesc(XmlArchive oArchive)
            {
                Name = oArchive.m_oReader.Name;
                // Recorded because ReadStartElement on a self-closing element such as <Value
                // type="Null" /> consumes it whole, so no end tag is left for ReadEndElement to
                // read.
                IsEmpty = oArchive.m_oReader.IsEmptyElement;
                ValueType = oArchive.ReadType();
                TypeName = oArchive.m_oReader[TypeNameAttribute];

                // A missing id attribute leaves ObjectID at 0, as for primitive values, which are
                // written without an id.
                string sID = oArchive.m_oReader[IDAttribute];
                if (sID != null)
                    ObjectID = Convert.ToInt64(sID);
                else
                    ObjectID = 0;

                // Only collections written through ZipCollection carry this attribute; when it is
                // absent the items are read as separate E elements.
                string sZip = oArchive.m_oReader[ZippedAttribute];
                if (sZip != null)
                    IsZipped = Convert.ToBoolean(sZip);
                else
                    IsZipped = false;

                // Only the root element is written with a version attribute, so every nested Value
                // and E snapshot gets 0 here.
                string sVersion = oArchive.m_oReader[VersionAttribute];
                if (sVersion != null)
                    ArchiveVersion = Convert.ToInt32(sVersion);
                else
                    ArchiveVersion = 0;
            }
        }

        #region Constructors / Destructors


        /// <summary>
        /// bStore true creates only the writer, false only the reader; calling a method of the
        /// other mode would use a null field, which the AssertIsStoring checks guard against.
        /// </summary>
        public XmlArchive(Stream oStream, bool bStore)
            : base(oStream, bStore)
        {
            if (bStore) {
                m_oWriter = XmlWriter.Create(oStream);
            }
            else {
                m_oReader = XmlReader.Create(oStream);
                // Skips any XML declaration, comments and whitespace so that ReadHeader finds the
                // reader on the root element.
                m_oReader.MoveToContent();
            }
        }

        /// <summary>
        /// Storing-only constructor that lets the caller choose writer settings such as indentation
        /// or encoding.
        /// </summary>
        public XmlArchive(Stream oStream, XmlWriterSettings oSettings)
            : base(oStream, true)
        {
            m_oWriter = XmlWriter.Create(oStream, oSettings);
        }

        /// <summary>
        /// Loading-only constructor with caller-supplied reader settings; like the two-mode
        /// constructor, it moves to the root element straight away.
        /// </summary>
        public XmlArchive(Stream oStream, XmlReaderSettings oSettings)
            : base(oStream, false)
        {
            m_oReader = XmlReader.Create(oStream, oSettings);
            m_oReader.MoveToContent();
        }

        #endregion

        #region Elements

        /// <summary>
        /// Format version written into the root element by WriteHeader.
        /// </summary>
        private const Int32 ArchiveVersion = 1;
        /// <summary>
        /// Replaced by ReadHeader with the version found in the stream, or 0 when the root has no
        /// version attribute.
        /// </summary>
        private Int32 m_nCurrentVersion = ArchiveVersion;
        /// <summary>
        /// A collection is compressed only when its Count is strictly greater than this, so 1025
        /// items can be zipped while 1024 items are always written as E elements.
        /// </summary>
        private const Int32 ZipThreshold = 1024;

        /// <summary>
        /// Resulting layout: &lt;Archive version="1"&gt; holds a sequence of &lt;Value&gt;
        /// elements, and a collection Value holds one &lt;E&gt; per item.
        /// </summary>
        private const String RootName = "Archive";
        private const String ValueNodeName = "Value";
        private const String SubValueNodeName = "E";

        private const String IDAttribute = "id";
        private const String ZippedAttribute = "zipped";
        private const String TypeNameAttribute = "typename";
        private const String VersionAttribute = "version";
        private const String ContainerAttribute = "container";
        private const String TypeAttribute = "type";

        /// <summary>
        /// Holds one entry per open element on the read path: the root from ReadHeader, each Value
        /// and each E. Push and pop must stay balanced, or ReadFooter reports invalid format.
        /// </summary>
        private Stack<ElementDesc> m_stElements = new Stack<ElementDesc>();
        private XmlWriter m_oWriter;
        private XmlReader m_oReader;

        /// <summary>
        /// Off by default, so collections are written item by item unless the caller enables it;
        /// reading does not depend on this flag.
        /// </summary>
        private Boolean m_bAllowCompression = false;


        #endregion

        #region Low Level Methods

        /// <summary>
        /// Rebuilds the EType from two attributes: a non-empty container attribute is parsed first,
        /// then the type attribute is parsed and OR-ed in. With neither present the result is
        /// EType.None. An unknown name makes Enum.Parse throw.
        /// </summary>
        protected override EType ReadType()
        {
            String sContainerType = m_oReader[ContainerAttribute];
            EType eType = EType.None;
            if (!String.IsNullOrEmpty(sContainerType))
                eType = (EType)Enum.Parse(typeof(EType), sContainerType);

            String sType = m_oReader[TypeAttribute];
            if (sType != null)
                eType |= (EType)Enum.Parse(typeof(EType), sType);

            return eType;
        }

        /// <summary>
        /// Splits the flags in two. If the Vector bit is set, container="Vector" is written. The
        /// type attribute is always written with the remaining bits, so ReadType OR-ing the two
        /// parses restores the original value. Must run before any element content, because XML
        /// attributes have to precede content.
        /// </summary>
        protected override void WriteType(EType eType)
        {
            if ((eType & EType.Vector) != 0)
                m_oWriter.WriteAttributeString(ContainerAttribute, EType.Vector.ToString());

            m_oWriter.WriteAttributeString(TypeAttribute, (eType & ~EType.Vector).ToString());
        }

        /// <summary>
        /// Opens the root element and stamps it with ArchiveVersion; WriteFooter closes it again,
        /// so every value written in between becomes its child.
        /// </summary>
        protected override void WriteHeader()
        {
            AssertIsStoring(true);
            m_oWriter.WriteStartElement(RootName);
            m_oWriter.WriteAttributeString(VersionAttribute, ArchiveVersion.ToString());
        }

        protected override void WriteFooter()
        {
            AssertIsStoring(true);
            m_oWriter.WriteEndElement();
        }

        /// <summary>
        /// Checks that the stream starts with the Archive root, records its version and pushes its
        /// snapshot. The snapshot stays on the stack until ReadFooter pops it.
        /// </summary>
        protected override void ReadHeader()
        {
            AssertIsStoring(false);

            if (!m_oReader.IsStartElement(RootName))
                throw new InvalidDataException("Invalid XML format");
            ElementDesc oDesc = new ElementDesc(this);
            m_nCurrentVersion = oDesc.ArchiveVersion;
            m_stElements.Push(oDesc);
            m_oReader.ReadStartElement(RootName);
        }

        /// <summary>
        /// Consumes the root's end tag, unless the root was self-closing, and pops the stack. If
        /// the popped entry is not the root, an earlier Read left a Value or E open, and
        /// InvalidDataException is thrown.
        /// </summary>
        protected override void ReadFooter()
        {
            AssertIsStoring(false);
            if (!CurrentElement.IsEmpty)
                m_oReader.ReadEndElement();
            if (m_stElements.Pop().Name != RootName)
                throw new InvalidDataException("Invalid XML format");
        }

        #endregion

        #region Helper Functions for Low Level Methods

        /// <summary>
        /// Only affects writing; a reader follows each element's zipped attribute whatever this
        /// value is.
        /// </summary>
        public Boolean AllowCompression
        {
            get { return m_bAllowCompression; }
            set { m_bAllowCompression = value; }
        }

        /// <summary>
        /// Top of the element stack, which is the Value or E element most recently entered; Peek
        /// throws if the stack is empty, for example before ReadHeader.
        /// </summary>
        private ElementDesc CurrentElement
        {
            get { return m_stElements.Peek(); }
        }

        /// <summary>
        /// Every Read method starts here: it throws unless the next content node is a Value start
        /// tag, snapshots its attributes, then steps inside it.
        /// </summary>
        private void ReadStartValue()
        {
            if (!m_oReader.IsStartElement(ValueNodeName))
                throw new InvalidDataException("Invalid XML format");
            m_stElements.Push(new ElementDesc(this));
            m_oReader.ReadStartElement(ValueNodeName);
        }

        /// <summary>
        /// Counterpart of ReadStartValue. An empty element has no end tag, so ReadEndElement is
        /// skipped for it and only the snapshot is popped.
        /// </summary>
        private void ReadEndValue()
        {
            if (!CurrentElement.IsEmpty)
                m_oReader.ReadEndElement();
            m_stElements.Pop();
        }

        /// <summary>
        /// Returns false without moving when the next node is not an E start tag, typically the
        /// closing tag of the enclosing Value. Collection readers use this as their loop condition.
        /// </summary>
        private Boolean ReadStartSubValue()
        {
            if (m_oReader.IsStartElement(SubValueNodeName)) {
                m_stElements.Push(new ElementDesc(this));
                m_oReader.ReadStartElement(SubValueNodeName);
                return true;
            }
            return false;
        }

        /// <summary>
        /// MoveToContent skips whitespace or other non-content nodes left after a nested Value or
        /// text, so that ReadEndElement sees the E end tag.
        /// </summary>
        private void ReadEndSubValue()
        {
            if (!CurrentElement.IsEmpty) {
                m_oReader.MoveToContent();
                m_oReader.ReadEndElement();
            }
            m_stElements.Pop();
        }

        /// <summary>
        /// Writes the zipped attribute, then the whole collection as one base64 text node. The
        /// payload is gzip data holding an Int32 item count followed by the items in BinaryWriter
        /// format, produced by fnWriteLoop.
        /// </summary>
        private void ZipCollection(Int32 nCount, VoidDelegate1<BinaryWriter> fnWriteLoop)
        {
            // Has to be written before WriteBase64, because once text content starts the writer no
            // longer accepts attributes on this element.
            m_oWriter.WriteAttributeString(ZippedAttribute, Convert.ToString(true));
            MemoryStream oSource = new MemoryStream();
            GZipStream oSourceZip = new GZipStream(oSource, CompressionMode.Compress, false);
            // Disposing the BinaryWriter also closes the GZipStream, which flushes the final
            // compressed block; reading oSource before this would give truncated data.
            using (BinaryWriter oWriter = new BinaryWriter(oSourceZip)) {
                oWriter.Write(nCount);
                fnWriteLoop(oWriter);
            }

            // MemoryStream.ToArray still works after the stream has been closed by the GZipStream.
            Byte[] aZipped = oSource.ToArray();
            m_oWriter.WriteBase64(aZipped, 0, aZipped.Length);
        }

        /// <summary>
        /// Reverses ZipCollection: decodes the element text from base64, decompresses it, reads the
        /// leading Int32 count and hands that count and the reader to fnReadLoop, which must read
        /// exactly that many items.
        /// </summary>
        private void UnzipCollection(VoidDelegate2<Int32, BinaryReader> fnReadLoop)
        {
            Byte[] aZipped = Convert.FromBase64String(m_oReader.ReadString());
            MemoryStream oSource = new MemoryStream(aZipped, 0, aZipped.Length);
            GZipStream oSourceUnzip = new GZipStream(oSource, CompressionMode.Decompress, false);
            using (BinaryReader oReader = new BinaryReader(oSourceUnzip)) {
                Int32 nCount = oReader.ReadInt32();
                fnReadLoop(nCount, oReader);
            }
        }

        #endregion

        #region Read Methods

        /// <summary>
        /// A Null-typed element, as written by Write(null) or WriteNull, yields null. Any other
        /// type must be String, and its text content becomes the value.
        /// </summary>
        public override void Read(out String value)
        {
            ReadStartValue();
            if (CurrentElement.ValueType == EType.Null)
                value = null;
            else {
                AssertIsType(CurrentElement.ValueType, EType.String);
                value = m_oReader.ReadString();
            }
            ReadEndValue();
        }

        /// <summary>
        /// Each E child is one item. An E element with no content is read as null, which is how
        /// Write(ICollection&lt;String&gt;) stores null entries.
        /// </summary>
        public override void Read(ICollection<String> value)
        {
            ReadStartValue();
            AssertIsType(CurrentElement.ValueType, EType.VectorString);
            AssertCollectionWriteable(value);
            value.Clear();
            while (ReadStartSubValue()) {
                // CurrentElement here is the E snapshot pushed by ReadStartSubValue, not the
                // enclosing Value.
                if (CurrentElement.IsEmpty)
                    value.Add(null);
                else
                    value.Add(m_oReader.ReadString());
                ReadEndSubValue();
            }
            ReadEndValue();
        }

        public override void Read(out SByte value)
        {
            ReadStartValue();
            AssertIsType(CurrentElement.ValueType, EType.Int8);
            value = Convert.ToSByte(m_oReader.ReadString());
            ReadEndValue();
        }

        /// <summary>
        /// The items are stored as one base64 string of raw bytes, one byte per SByte; each decoded
        /// byte is cast back to SByte.
        /// </summary>
        public override void Read(ICollection<SByte> value)
        {
            ReadStartValue();
            AssertIsType(CurrentElement.ValueType, EType.VectorInt8);
            AssertCollectionWriteable(value);
            value.Clear();
            // A zero-length collection may be written as a self-closing Value with no text, so
            // String.Empty is decoded instead, giving zero bytes.
            String sBytes = CurrentElement.IsEmpty ? String.Empty : m_oReader.ReadString();
            Byte[] aBytes = Convert.FromBase64String(sBytes);
            for (Int32 i = 0; i < aBytes.Length; ++i)
                value.Add((SByte)aBytes[i]);
            ReadEndValue();
        }

        public override void Read(out Int16 value)
        {
            ReadStartValue();
            AssertIsType(CurrentElement.ValueType, EType.Int16);
            value = Convert.ToInt16(m_oReader.ReadString());
            ReadEndValue();
        }

        /// <summary>
        /// The zipped attribute of the Value decides the layout: compressed binary with a count
        /// prefix, or one E element per item whose text is converted with Convert.ToInt16.
        /// </summary>
        public override void Read(ICollection<Int16> value)
        {
            ReadStartValue();
            AssertIsType(CurrentElement.ValueType, EType.VectorInt16);
            AssertCollectionWriteable(value);
            value.Clear();

            // The decision uses what the stream records, so a compressed collection loads even
            // when AllowCompression is false on this archive.
            if (CurrentElement.IsZipped) {
                UnzipCollection(delegate(Int32 nCount, BinaryReader oReader) {
                    for (; nCount > 0; nCount -= 1)
                        value.Add(oReader.ReadInt16());
                });
            }
            else {
                while (ReadStartSubValue()) {
                    value.Add(Convert.ToInt16(m_oReader.ReadString()));
                    ReadEndSubValue();
                }
            }

            ReadEndValue();
        }

        public override void Read(out Int32 value)
        {
            ReadStartValue();
            AssertIsType(CurrentElement.ValueType, EType.Int32);
            value = Convert.ToInt32(m_oReader.ReadString());
            ReadEndValue();
        }

        /// <summary>
        /// Same two layouts as the Int16 collection; in the zipped form each item is 4 bytes read
        /// by ReadInt32.
        /// </summary>
        public override void Read(ICollection<Int32> value)
        {
            ReadStartValue();
            AssertIsType(CurrentElement.ValueType, EType.VectorInt32);
            AssertCollectionWriteable(value);
            value.Clear();

            if (CurrentElement.IsZipped) {
                UnzipCollection(delegate (Int32 nCount, BinaryReader oReader) {
                    for (; nCount > 0; nCount -= 1)
                        value.Add(oReader.ReadInt32());
                });
            }
            else {
                while (ReadStartSubValue()) {
                    value.Add(Convert.ToInt32(m_oReader.ReadString()));
                    ReadEndSubValue();
                }
            }

            ReadEndValue();
        }

        public override void Read(out Int64 value)
        {
            ReadStartValue();
            AssertIsType(CurrentElement.ValueType, EType.Int64);
            value = Convert.ToInt64(m_oReader.ReadString());
            ReadEndValue();
        }

        public override void Read(ICollection<Int64> value)
        {
            ReadStartValue();
            AssertIsType(CurrentElement.ValueType, EType.VectorInt64);
            AssertCollectionWriteable(value);
            value.Clear();

            if (CurrentElement.IsZipped) {
                UnzipCollection(delegate(Int32 nCount, BinaryReader oReader) {
                    for (; nCount > 0; nCount -= 1)
                        value.Add(oReader.ReadInt64());
                });
            }
            else {
                while (ReadStartSubValue()) {
                    value.Add(Convert.ToInt64(m_oReader.ReadString()));
                    ReadEndSubValue();
                }
            }

            ReadEndValue();
        }

        public override void Read(out Byte value)
        {
            ReadStartValue();
            AssertIsType(CurrentElement.ValueType, EType.UInt8);
            value = Convert.ToByte(m_oReader.ReadString());
            ReadEndValue();
        }

        /// <summary>
        /// Byte collections are written as base64 and never zipped, whatever their size; an empty
        /// element decodes to zero bytes.
        /// </summary>
        public override void Read(ICollection<Byte> value)
        {
            ReadStartValue();
            AssertIsType(CurrentElement.ValueType, EType.VectorUInt8);
            AssertCollectionWriteable(value);
            value.Clear();
            String sBytes = CurrentElement.IsEmpty ? String.Empty : m_oReader.ReadString();
            Byte[] aBytes = Convert.FromBase64String(sBytes);
            for (Int32 i = 0; i < aBytes.Length; ++i)
                value.Add(aBytes[i]);
            ReadEndValue();
        }

        public override void Read(out UInt16 value)
        {
            ReadStartValue();
            AssertIsType(CurrentElement.ValueType, EType.UInt16);
            value = Convert.ToUInt16(m_oReader.ReadString());
            ReadEndValue();
        }

        public override void Read(ICollection<UInt16> value)
        {
            ReadStartValue();
            AssertIsType(CurrentElement.ValueType, EType.VectorUInt16);
            AssertCollectionWriteable(value);
            value.Clear();

            if (CurrentElement.IsZipped) {
                UnzipCollection(delegate(Int32 nCount, BinaryReader oReader) {
                    for (; nCount > 0; nCount -= 1)
                        value.Add(oReader.ReadUInt16());
                });
            }
            else {
                while (ReadStartSubValue()) {
                    value.Add(Convert.ToUInt16(m_oReader.ReadString()));
                    ReadEndSubValue();
                }
            }

            ReadEndValue();
        }

        public override void Read(out UInt32 value)
        {
            ReadStartValue();
            AssertIsType(CurrentElement.ValueType, EType.UInt32);
            value = Convert.ToUInt32(m_oReader.ReadString());
            ReadEndValue();
        }

        public override void Read(ICollection<UInt32> value)
        {
            ReadStartValue();
            AssertIsType(CurrentElement.ValueType, EType.VectorUInt32);
            AssertCollectionWriteable(value);
            value.Clear();

            if (CurrentElement.IsZipped) {
                UnzipCollection(delegate(Int32 nCount, BinaryReader oReader) {
                    for (; nCount > 0; nCount -= 1)
                        value.Add(oReader.ReadUInt32());
                });
            }
            else {
                while (ReadStartSubValue()) {
                    value.Add(Convert.ToUInt32(m_oReader.ReadString()));
                    ReadEndSubValue();
                }
            }

            ReadEndValue();
        }

        public override void Read(out UInt64 value)
        {
            ReadStartValue();
            AssertIsType(CurrentElement.ValueType, EType.UInt64);
            value = Convert.ToUInt64(m_oReader.ReadString());
            ReadEndValue();
        }

        public override void Read(ICollection<UInt64> value)
        {
            ReadStartValue();
            AssertIsType(CurrentElement.ValueType, EType.VectorUInt64);
            AssertCollectionWriteable(value);
            value.Clear();

            if (CurrentElement.IsZipped) {
                UnzipCollection(delegate(Int32 nCount, BinaryReader oReader) {
                    for (; nCount > 0; nCount -= 1)
                        value.Add(oReader.ReadUInt64());
                });
            }
            else {
                while (ReadStartSubValue()) {
                    value.Add(Convert.ToUInt64(m_oReader.ReadString()));
                    ReadEndSubValue();
                }
            }

            ReadEndValue();
        }

        /// <summary>
        /// Written as a one-character string; Convert.ToChar throws unless the text is exactly one
        /// character long.
        /// </summary>
        public override void Read(out Char value)
        {
            ReadStartValue();
            AssertIsType(CurrentElement.ValueType, EType.Char);
            value = Convert.ToChar(m_oReader.ReadString());
            ReadEndValue();
        }

        /// <summary>
        /// The whole collection is stored as a single string built from the characters in order,
        /// and each character of it becomes one item.
        /// </summary>
        public override void Read(ICollection<Char> value)
        {
            ReadStartValue();
            AssertIsType(CurrentElement.ValueType, EType.VectorChar);
            AssertCollectionWriteable(value);
            value.Clear();
            String sChars = m_oReader.ReadString();
            foreach (Char sChar in sChars)
                value.Add(sChar);
            ReadEndValue();
        }

        public override void Read(out Boolean value)
        {
            ReadStartValue();
            AssertIsType(CurrentElement.ValueType, EType.Boolean);
            value = Convert.ToBoolean(m_oReader.ReadString());
            ReadEndValue();
        }

        public override void Read(ICollection<Boolean> value)
        {
            ReadStartValue();
            AssertIsType(CurrentElement.ValueType, EType.VectorBoolean);
            AssertCollectionWriteable(value);
            value.Clear();

            if (CurrentElement.IsZipped) {
                UnzipCollection(delegate(Int32 nCount, BinaryReader oReader) {
                    for (; nCount > 0; nCount -= 1)
                        value.Add(oReader.ReadBoolean());
                });
            }
            else {
                while (ReadStartSubValue()) {
                    value.Add(Convert.ToBoolean(m_oReader.ReadString()));
                    ReadEndSubValue();
                }
            }

            ReadEndValue();
        }

        /// <summary>
        /// XmlConvert parses the XSD number form that XmlWriter.WriteValue produces for Single.
        /// </summary>
        public override void Read(out Single value)
        {
            ReadStartValue();
            AssertIsType(CurrentElement.ValueType, EType.Single);
            value = XmlConvert.ToSingle(m_oReader.ReadString());
            ReadEndValue();
        }

        public override void Read(ICollection<Single> value)
        {
            ReadStartValue();
            AssertIsType(CurrentElement.ValueType, EType.VectorSingle);
            AssertCollectionWriteable(value);
            value.Clear();

            if (CurrentElement.IsZipped) {
                UnzipCollection(delegate(Int32 nCount, BinaryReader oReader) {
                    for (; nCount > 0; nCount -= 1)
                        value.Add(oReader.ReadSingle());
                });
            }
            else {
                while (ReadStartSubValue()) {
                    value.Add(XmlConvert.ToSingle(m_oReader.ReadString()));
                    ReadEndSubValue();
                }
            }

            ReadEndValue();
        }

        public override void Read(out Double value)
        {
            ReadStartValue();
            AssertIsType(CurrentElement.ValueType, EType.Double);
            value = XmlConvert.ToDouble(m_oReader.ReadString());
            ReadEndValue();
        }

        public override void Read(ICollection<Double> value)
        {
            ReadStartValue();
            AssertIsType(CurrentElement.ValueType, EType.VectorDouble);
            AssertCollectionWriteable(value);
            value.Clear();

            if (CurrentElement.IsZipped) {
                UnzipCollection(delegate(Int32 nCount, BinaryReader oReader) {
                    for (; nCount > 0; nCount -= 1)
                        value.Add(oReader.ReadDouble());
                });
            }
            else {
                while (ReadStartSubValue()) {
                    value.Add(XmlConvert.ToDouble(m_oReader.ReadString()));
                    ReadEndSubValue();
                }
            }

            ReadEndValue();
        }

        /// <summary>
        /// Shared references are resolved by the id attribute. The first occurrence of an id holds
        /// the object's content and is loaded into a new T; later occurrences carry only the id and
        /// return the instance already in the loading table.
        /// </summary>
        public override void ReadObject<T>(out T value)
        {
            ReadStartValue();
            if (CurrentElement.ValueType == EType.Null)
                value = null;
            else {
                AssertIsType(EType.ReferenceType, CurrentElement.ValueType);

                // A null result means this id has not been loaded yet in this archive.
                Object oObject = m_oLoadingTable.GetObject(CurrentElement.ObjectID);
                if (oObject == null) {
                    value = new T();
                    // The object is registered before Load runs, so a reference back to it from
                    // inside its own content resolves to this instance instead of starting a
                    // second load.
                    m_oLoadingTable.EnterObject(CurrentElement.ObjectID, value);
                    value.Load(this);
                }
                else {
                    // An id that already maps to an object of another type than T is treated as
                    // corrupt data.
                    value = oObject as T;
                    if (value == null)
                        throw new InvalidDataException("Object type mismatch");
                }
            }
            ReadEndValue();
        }

        /// <summary>
        /// Each E wraps a full Value element, so ReadObject handles every item, including null
        /// items and ids shared with objects read earlier.
        /// </summary>
        public override void ReadObject<T>(ICollection<T> value)
        {
            ReadStartValue();
            AssertIsType(CurrentElement.ValueType, EType.VectorReferenceType);
            AssertCollectionWriteable(value);
            value.Clear();
            while (ReadStartSubValue()) {
                T item;
                ReadObject(out item);
                value.Add(item);
                ReadEndSubValue();
            }
            ReadEndValue();
        }

        /// <summary>
        /// Value types carry no id and are not shared, so each element is always loaded into a
        /// fresh T.
        /// </summary>
        public override void ReadValueType<T>(out T value)
        {
            ReadStartValue();
            AssertIsType(CurrentElement.ValueType, EType.ValueType);
            value = new T();
            value.Load(this);
            ReadEndValue();
        }

        /// <summary>
        /// Each item is a nested Value inside its own E, read by ReadValueType.
        /// </summary>
        public override void ReadValueType<T>(ICollection<T> value)
        {
            ReadStartValue();

            AssertIsType(CurrentElement.ValueType, EType.VectorValueType);
            AssertCollectionWriteable(value);
            value.Clear();

            while (ReadStartSubValue()) {
                T item;
                ReadValueType(out item);
                value.Add(item);

                ReadEndSubValue();
            }

            ReadEndValue();
        }

        /// <summary>
        /// The element text is the base64 form of a BinaryFormatter stream. As with ReadObject, an
        /// id already in the loading table is returned without reading any content.
        /// </summary>
        public override void ReadSerializable(out Object value)
        {
            ReadStartValue();
            if (CurrentElement.ValueType == EType.Null)
                value = null;
            else {
                AssertIsType(EType.ClrSerializable, CurrentElement.ValueType);
                Object oObject = m_oLoadingTable.GetObject(CurrentElement.ObjectID);
                if (oObject == null) {
                    IFormatter oFormatter = new BinaryFormatter();
                    String sBase64 = m_oReader.ReadString();
                    Byte[] aBase64 = Convert.FromBase64String(sBase64);
                    using (Stream oStream = new MemoryStream(aBase64, 0, aBase64.Length)) {
                        value = oFormatter.Deserialize(oStream);
                    }
                    // Registered only after Deserialize returns, since BinaryFormatter builds the
                    // whole object graph itself.
                    m_oLoadingTable.EnterObject(CurrentElement.ObjectID, value);
                }
                else {
                    value = oObject;
                }
            }
            ReadEndValue();
        }

        /// <summary>
        /// Unlike ReadObject, the concrete type comes from the typename attribute, which
        /// WriteVirtual writes only on an object's first occurrence, so it is only needed when the
        /// id is new.
        /// </summary>
        public override void ReadVirtual<T>(out T value)
        {
            ReadStartValue();
            if (CurrentElement.ValueType == EType.Null)
                value = null;
            else {
                AssertIsType(EType.Interface, CurrentElement.ValueType);

                Object oObject = m_oLoadingTable.GetObject(CurrentElement.ObjectID);
                if (oObject == null) {
                    // ResolveType belongs to the base class; a null result turns into
                    // TypeLoadException naming the type that failed.
                    Type oType = ResolveType(CurrentElement.TypeName);
                    if (oType == null)
                        throw new TypeLoadException("Type " + CurrentElement.TypeName + " could not be resolved");

                    // Activator.CreateInstance needs a public parameterless constructor on the
                    // resolved type, and throws otherwise.
                    oObject = Activator.CreateInstance(oType);
                    value = oObject as T;
                    if (value == null)
                        throw new InvalidDataException("Object type mismatch");

                    IArchivable oArchivable = oObject as IArchivable;
                    if (oArchivable == null)
                        throw new InvalidDataException("Object does not implement IArchivable");

                    // Entered into the loading table before Load, for the same reason as in
                    // ReadObject: references back to this object during its own load must find it.
                    m_oLoadingTable.EnterObject(CurrentElement.ObjectID, value);
                    oArchivable.Load(this);
                }
                else {
                    value = oObject as T;
                    if (value == null)
                        throw new InvalidDataException("Object type mismatch");
                }
            }
            ReadEndValue();
        }

        /// <summary>
        /// Each item is a nested Value inside its own E, read by ReadVirtual; items may be of
        /// different concrete types.
        /// </summary>
        public override void ReadVirtual<T>(ICollection<T> value)
        {
            ReadStartValue();
            AssertIsType(CurrentElement.ValueType, EType.VectorInterface);
            AssertCollectionWriteable(value);
            value.Clear();
            while (ReadStartSubValue()) {
                T item;
                ReadVirtual(out item);
                value.Add(item);

                ReadEndSubValue();
            }
            ReadEndValue();
        }
        #endregion

        #region Write Methods

        /// <summary>
        /// Null is stored as a Value typed Null with no text, which Read(out String) turns back
        /// into null.
        /// </summary>
        public override void Write(String value)
        {
            AssertIsStoring(true);
            m_oWriter.WriteStartElement(ValueNodeName);
            if (value == null)
                WriteType(EType.Null);
            else {
                WriteType(EType.String);
                m_oWriter.WriteValue(value);
            }
            m_oWriter.WriteEndElement();
        }

        /// <summary>
        /// A null item becomes an E element with no content, which the reader turns back into null.
        /// </summary>
        public override void Write(ICollection<String> value)
        {
            AssertIsStoring(true);
            m_oWriter.WriteStartElement(ValueNodeName);
            WriteType(EType.VectorString);
            foreach (String sValue in value) {
                m_oWriter.WriteStartElement(SubValueNodeName);
                if (sValue != null)
                    m_oWriter.WriteValue(sValue);
                m_oWriter.WriteEndElement();
            }
            m_oWriter.WriteEndElement();
        }

        public override void Write(SByte value)
        {
            AssertIsStoring(true);
            m_oWriter.WriteStartElement(ValueNodeName);
            WriteType(EType.Int8);
            m_oWriter.WriteValue(value);
            m_oWriter.WriteEndElement();
        }

        /// <summary>
        /// The items are copied into a byte array with the same bit pattern and written as one
        /// base64 text node. Marshal.SizeOf(typeof(SByte)) is 1, so 10 items give 10 bytes.
        /// </summary>
        public override unsafe void Write(ICollection<SByte> value)
        {
            AssertIsStoring(true);
            m_oWriter.WriteStartElement(ValueNodeName);
            WriteType(EType.VectorInt8);

            SByte[] aValues = new SByte[value.Count];
            value.CopyTo(aValues, 0);
            // Pinning both arrays with fixed keeps their addresses stable while RtlMoveMemory
            // copies between them.
            Byte[] aBytes = new Byte[value.Count * Marshal.SizeOf(typeof(SByte))];
            fixed (SByte* pValues = aValues) {
                fixed (Byte* pBytes = aBytes) {
                    PInvoke.RtlMoveMemory(new IntPtr(pBytes), new IntPtr(pValues), aBytes.Length);
                }
            }

            m_oWriter.WriteBase64(aBytes, 0, aBytes.Length);
            m_oWriter.WriteEndElement();
        }

        public override void Write(Int16 value)
        {
            AssertIsStoring(true);
            m_oWriter.WriteStartElement(ValueNodeName);
            WriteType(EType.Int16);
            m_oWriter.WriteValue(value);
            m_oWriter.WriteEndElement();
        }

        /// <summary>
        /// Compression needs both a size above ZipThreshold and AllowCompression. Otherwise each
        /// item is written as its own E element.
        /// </summary>
        public override void Write(ICollection<Int16> value)
        {
            AssertIsStoring(true);
            m_oWriter.WriteStartElement(ValueNodeName);
            WriteType(EType.VectorInt16);
            // For example, 2000 items with compression allowed become one base64 text node whose
            // payload is a 4-byte count plus 2000 two-byte values before gzip; with 500 items, 500
            // E elements are written.
            if (value.Count > ZipThreshold && AllowCompression) {
                ZipCollection(value.Count, delegate(BinaryWriter oWriter) {
                    foreach (Int16 nValue in value)
                        oWriter.Write(nValue);
                });
            }
            else {
                foreach (Int16 nValue in value) {
                    m_oWriter.WriteStartElement(SubValueNodeName);
                    m_oWriter.WriteValue(nValue);
                    m_oWriter.WriteEndElement();
                }
            }

            m_oWriter.WriteEndElement();
        }

        public override void Write(Int32 value)
        {
            AssertIsStoring(true);
            m_oWriter.WriteStartElement(ValueNodeName);
            WriteType(EType.Int32);
            m_oWriter.WriteValue(value);
            m_oWriter.WriteEndElement();
        }

        public override void Write(ICollection<Int32> value)
        {
            AssertIsStoring(true);
            m_oWriter.WriteStartElement(ValueNodeName);
            WriteType(EType.VectorInt32);
            if (value.Count > ZipThreshold && AllowCompression) {
                ZipCollection(value.Count, delegate(BinaryWriter oWriter) {
                    foreach (Int32 nValue in value)
                        oWriter.Write(nValue);
                });
            }
            else {
                foreach (Int32 nValue in value) {
                    m_oWriter.WriteStartElement(SubValueNodeName);
                    m_oWriter.WriteValue(nValue);
                    m_oWriter.WriteEndElement();
                }
            }

            m_oWriter.WriteEndElement();
        }

        public override void Write(Int64 value)
        {
            AssertIsStoring(true);
            m_oWriter.WriteStartElement(ValueNodeName);
            WriteType(EType.Int64);
            m_oWriter.WriteValue(value);
            m_oWriter.WriteEndElement();
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
        public override void Write(ICollection<Int64> value)
        {
            AssertIsStoring(true);
            AssertCollectionNotNull(value);

            m_oWriter.WriteStartElement(ValueNodeName);
            WriteType(EType.VectorInt64);
            if (value.Count > ZipThreshold && AllowCompression) {
                ZipCollection(value.Count, delegate(BinaryWriter oWriter) {
                    foreach (Int64 nValue in value)
                        oWriter.Write(nValue);
                });
            }
            else {
                foreach (Int64 nValue in value) {
                    m_oWriter.WriteStartElement(SubValueNodeName);
                    m_oWriter.WriteValue(nValue);
                    m_oWriter.WriteEndElement();
                }
            }
            m_oWriter.WriteEndElement();
        }

        public override void Write(Byte value)
        {
            AssertIsStoring(true);
            m_oWriter.WriteStartElement(ValueNodeName);
            WriteType(EType.UInt8);
            m_oWriter.WriteValue(value);
            m_oWriter.WriteEndElement();
        }

        /// <summary>
        /// Written as a single base64 text node, never zipped and never split into E elements;
        /// Read(ICollection&lt;Byte&gt;) expects exactly this.
        /// </summary>
        public override void Write(ICollection<Byte> value)
        {
            AssertIsStoring(true);
            m_oWriter.WriteStartElement(ValueNodeName);
            WriteType(EType.VectorUInt8);
            Byte[] aValues = new Byte[value.Count];
            value.CopyTo(aValues, 0);
            m_oWriter.WriteBase64(aValues, 0, aValues.Length);
            m_oWriter.WriteEndElement();
        }

        public override void Write(UInt16 value)
        {
            AssertIsStoring(true);
            m_oWriter.WriteStartElement(ValueNodeName);
            WriteType(EType.UInt16);
            m_oWriter.WriteValue(value);
            m_oWriter.WriteEndElement();
        }

        public override void Write(ICollection<UInt16> value)
        {
            AssertIsStoring(true);
            m_oWriter.WriteStartElement(ValueNodeName);
            WriteType(EType.VectorUInt16);
            if (value.Count > ZipThreshold && AllowCompression) {
                ZipCollection(value.Count, delegate(BinaryWriter oWriter) {
                    foreach (UInt16 nValue in value)
                        oWriter.Write(nValue);
                });
            }
            else {
                foreach (UInt16 nValue in value) {
                    m_oWriter.WriteStartElement(SubValueNodeName);
                    m_oWriter.WriteValue(nValue);
                    m_oWriter.WriteEndElement();
                }
            }
            m_oWriter.WriteEndElement();
        }

        public override void Write(UInt32 value)
        {
            AssertIsStoring(true);
            m_oWriter.WriteStartElement(ValueNodeName);
            WriteType(EType.UInt32);
            m_oWriter.WriteValue(value);
            m_oWriter.WriteEndElement();
        }

        public override void Write(ICollection<UInt32> value)
        {
            AssertIsStoring(true);
            m_oWriter.WriteStartElement(ValueNodeName);
            WriteType(EType.VectorUInt32);
            if (value.Count > ZipThreshold && AllowCompression) {
                ZipCollection(value.Count, delegate(BinaryWriter oWriter) {
                    foreach (UInt32 nValue in value)
                        oWriter.Write(nValue);
                });
            }
            else {
                foreach (UInt32 nValue in value) {
                    m_oWriter.WriteStartElement(SubValueNodeName);
                    m_oWriter.WriteValue(nValue);
                    m_oWriter.WriteEndElement();
                }
            }
            m_oWriter.WriteEndElement();
        }

        public override void Write(UInt64 value)
        {
            AssertIsStoring(true);
            m_oWriter.WriteStartElement(ValueNodeName);
            WriteType(EType.UInt64);
            // The number is turned into text with XmlConvert first and that string is written,
            // which Convert.ToUInt64 parses back on reading; the collection overload does the same
            // for each E item.
            m_oWriter.WriteValue(XmlConvert.ToString(value));
            m_oWriter.WriteEndElement();
        }

        public override void Write(ICollection<UInt64> value)
        {
            AssertIsStoring(true);
            m_oWriter.WriteStartElement(ValueNodeName);
            WriteType(EType.VectorUInt64);
            if (value.Count > ZipThreshold && AllowCompression) {
                ZipCollection(value.Count, delegate(BinaryWriter oWriter) {
                    foreach (UInt64 nValue in value)
                        oWriter.Write(nValue);
                });
            }
            else {
                foreach (UInt64 nValue in value) {
                    m_oWriter.WriteStartElement(SubValueNodeName);
                    m_oWriter.WriteValue(XmlConvert.ToString(nValue));
                    m_oWriter.WriteEndElement();
                }
            }
            m_oWriter.WriteEndElement();
        }

        public override void Write(Char value)
        {
            AssertIsStoring(true);
            m_oWriter.WriteStartElement(ValueNodeName);
            WriteType(EType.Char);
            m_oWriter.WriteValue(value.ToString());
            m_oWriter.WriteEndElement();
        }

        /// <summary>
        /// Stored as one string with all characters in order, matching
        /// Read(ICollection&lt;Char&gt;).
        /// </summary>
        public override void Write(ICollection<Char> value)
        {
            AssertIsStoring(true);
            m_oWriter.WriteStartElement(ValueNodeName);
            WriteType(EType.VectorChar);

            Char[] aChars = new Char[value.Count];
            value.CopyTo(aChars, 0);
            String sChars = new String(aChars);
            m_oWriter.WriteValue(sChars);

            m_oWriter.WriteEndElement();
        }

        public override void Write(Boolean value)
        {
            AssertIsStoring(true);
            m_oWriter.WriteStartElement(ValueNodeName);
            WriteType(EType.Boolean);
            m_oWriter.WriteValue(value);
            m_oWriter.WriteEndElement();
        }

        public override void Write(ICollection<Boolean> value)
        {
            AssertIsStoring(true);
            m_oWriter.WriteStartElement(ValueNodeName);
            WriteType(EType.VectorBoolean);
            if (value.Count > ZipThreshold && AllowCompression) {
                ZipCollection(value.Count, delegate(BinaryWriter oWriter) {
                    foreach (Boolean bValue in value)
                        oWriter.Write(bValue);
                });
            }
            else {
                foreach (Boolean bValue in value) {
                    m_oWriter.WriteStartElement(SubValueNodeName);
                    m_oWriter.WriteValue(bValue);
                    m_oWriter.WriteEndElement();
                }
            }
            m_oWriter.WriteEndElement();
        }

        public override void Write(Single value)
        {
            AssertIsStoring(true);
            m_oWriter.WriteStartElement(ValueNodeName);
            WriteType(EType.Single);
            m_oWriter.WriteValue(value);
            m_oWriter.WriteEndElement();
        }

        public override void Write(ICollection<Single> value)
        {
            AssertIsStoring(true);
            m_oWriter.WriteStartElement(ValueNodeName);
            WriteType(EType.VectorSingle);
            if (value.Count > ZipThreshold && AllowCompression) {
                ZipCollection(value.Count, delegate(BinaryWriter oWriter) {
                    foreach (Single fValue in value)
                        oWriter.Write(fValue);
                });
            }
            else {
                foreach (Single fValue in value) {
                    m_oWriter.WriteStartElement(SubValueNodeName);
                    m_oWriter.WriteValue(fValue);
                    m_oWriter.WriteEndElement();
                }
            }
            m_oWriter.WriteEndElement();
        }

        public override void Write(Double value)
        {
            AssertIsStoring(true);
            m_oWriter.WriteStartElement(ValueNodeName);
            WriteType(EType.Double);
            m_oWriter.WriteValue(value);
            m_oWriter.WriteEndElement();
        }

        public override void Write(ICollection<Double> value)
        {
            AssertIsStoring(true);
            m_oWriter.WriteStartElement(ValueNodeName);
            WriteType(EType.VectorDouble);
            if (value.Count > ZipThreshold && AllowCompression) {
                ZipCollection(value.Count, delegate(BinaryWriter oWriter) {
                    foreach (Double fValue in value)
                        oWriter.Write(fValue);
                });
            }
            else {
                foreach (Double fValue in value) {
                    m_oWriter.WriteStartElement(SubValueNodeName);
                    m_oWriter.WriteValue(fValue);
                    m_oWriter.WriteEndElement();
                }
            }
            m_oWriter.WriteEndElement();
        }

        /// <summary>
        /// Writes a Value typed ReferenceType with the id returned by the storing table. The
        /// content is written through Store only when that table sets bToBeSaved; otherwise the
        /// element holds just the id, which ReadObject resolves to the instance it loaded before.
        /// </summary>
        public override void WriteObject<T>(T value)
        {
            AssertIsStoring(true);
            m_oWriter.WriteStartElement(ValueNodeName);
            if (value == null)
                WriteType(EType.Null);
            else {
                Boolean bToBeSaved;
                Int64 nID = m_oStoringTable.EnterObject(value, out bToBeSaved);
                WriteType(EType.ReferenceType);
                // The id attribute must come before value.Store writes any child elements, because
                // attributes cannot follow content.
                m_oWriter.WriteAttributeString(IDAttribute, nID.ToString());

                if (bToBeSaved) {
                    value.Store(this);
                }
            }
            m_oWriter.WriteEndElement();
        }

        /// <summary>
        /// Each item is wrapped in an E element holding a full Value, which lets null items and
        /// repeated references keep their own type and id attributes.
        /// </summary>
        public override void WriteObject<T>(ICollection<T> value)
        {
            AssertIsStoring(true);
            m_oWriter.WriteStartElement(ValueNodeName);
            WriteType(EType.VectorReferenceType);
            foreach (T oItem in value)
            {
                m_oWriter.WriteStartElement(SubValueNodeName);
                WriteObject(oItem);
                m_oWriter.WriteEndElement();
            }
            m_oWriter.WriteEndElement();
        }

        /// <summary>
        /// No id or reference tracking: each call writes the full content through Store, so the
        /// same value written twice is stored twice.
        /// </summary>
        public override void WriteValueType<T>(T value)
        {
            AssertIsStoring(true);
            m_oWriter.WriteStartElement(ValueNodeName);
            WriteType(EType.ValueType);
            value.Store(this);
            m_oWriter.WriteEndElement();
        }

        /// <summary>
        /// Each item is wrapped in an E element that contains its own Value element.
        /// </summary>
        public override void WriteValueType<T>(ICollection<T> value)
        {
            AssertIsStoring(true);
            m_oWriter.WriteStartElement(ValueNodeName);
            WriteType(EType.VectorValueType);
            foreach (T oItem in value)
            {
                m_oWriter.WriteStartElement(SubValueNodeName);
                WriteValueType(oItem);
                m_oWriter.WriteEndElement();
            }
            m_oWriter.WriteEndElement();
        }

        /// <summary>
        /// The object gets an id as in WriteObject, and when it is to be saved its BinaryFormatter
        /// bytes become the base64 text of the element.
        /// </summary>
        public override void WriteSerializable(Object value)
        {
            AssertIsStoring(true);
            m_oWriter.WriteStartElement(ValueNodeName);
            if (value == null)
                WriteType(EType.Null);
            else {
                Boolean bToBeSaved;
                Int64 nID = m_oStoringTable.EnterObject(value, out bToBeSaved);
                WriteType(EType.ClrSerializable);
                m_oWriter.WriteAttributeString(IDAttribute, nID.ToString());

                if (bToBeSaved) {
                    BinaryFormatter oSerializer = new BinaryFormatter();
                    using (Stream oStream = new MemoryStream()) {
                        oSerializer.Serialize(oStream, value);
                        // The cast is valid because oStream was created as a MemoryStream just
                        // above; ToArray copies its whole contents.
                        Byte[] aValue = ((MemoryStream)oStream).ToArray();
                        m_oWriter.WriteBase64(aValue, 0, aValue.Length);
                    }
                }
            }
            m_oWriter.WriteEndElement();
        }

        /// <summary>
        /// Like WriteObject, but when the object is to be saved the typename attribute records its
        /// runtime type's FullName, so ReadVirtual can create that type without knowing it in
        /// advance.
        /// </summary>
        public override void WriteVirtual<T>(T value)
        {
            AssertIsStoring(true);
            m_oWriter.WriteStartElement(ValueNodeName);
            if (value == null)
                WriteType(EType.Null);
            else {
                Boolean bToBeSaved;
                Int64 nID = m_oStoringTable.EnterObject(value, out bToBeSaved);
                WriteType(EType.Interface);
                m_oWriter.WriteAttributeString(IDAttribute, nID.ToString());

                if (bToBeSaved) {
                    Type oType = value.GetType();
                    // Written before Store, while attributes are still allowed. A value that does
                    // not implement IArchivable throws after this attribute is already out,
                    // leaving the element open in the output.
                    m_oWriter.WriteAttributeString(TypeNameAttribute, oType.FullName);
                    IArchivable oArchivable = value as IArchivable;
                    if (oArchivable == null)
                        throw new ArgumentException("Object does not implement IArchivable");
                    oArchivable.Store(this);
                }
            }
            m_oWriter.WriteEndElement();
        }

        /// <summary>
        /// Each item is wrapped in an E element and written through WriteVirtual, so every item
        /// keeps its own id and typename.
        /// </summary>
        public override void WriteVirtual<T>(ICollection<T> value)
        {
            AssertIsStoring(true);
            m_oWriter.WriteStartElement(ValueNodeName);
            WriteType(EType.VectorInterface);
            foreach (T oItem in value)
            {
                m_oWriter.WriteStartElement(SubValueNodeName);
                WriteVirtual(oItem);
                m_oWriter.WriteEndElement();
            }
            m_oWriter.WriteEndElement();
        }

        /// <summary>
        /// Writes a Value typed Null with no content; the readers that accept Null (string, object,
        /// serializable and virtual) return null for it.
        /// </summary>
        public override void WriteNull()
        {
            AssertIsStoring(true);
            m_oWriter.WriteStartElement(ValueNodeName);
            WriteType(EType.Null);
            m_oWriter.WriteEndElement();
        }

        #endregion
        #region Close Archive

        /// <summary>
        /// Closing the writer flushes any output still pending. Setting the fields to null makes a
        /// second Dispose skip both closes. Whether the underlying stream is closed as well depends
        /// on the CloseOutput or CloseInput setting, which is false by default for readers and
        /// writers built without explicit settings.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            if (m_oWriter != null) {
                m_oWriter.Close();
                m_oWriter = null;
            }

            if (m_oReader != null) {
                m_oReader.Close();
                m_oReader = null;
            }
        } 
        #endregion
    }
}
