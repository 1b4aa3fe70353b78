/*
 * Round-trips IArchivable objects through BinaryArchive and XmlArchive, most tests once per format
 * from Formats. Store serializes a root into a byte array, and Load deserializes it through
 * OpenBound, which binds the renriTra.VM types by full name. Pair and Record cover primitive
 * vectors, value types, a BinaryFormatter value and a self reference. A renriTra.VM Matrix covers
 * shared object references. Further tests check compression, a wrong type tag, foreign headers,
 * TypeResolve and calls made in the wrong mode.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using renriTra.Serialization;
using renriTra.VM;
using Xunit;

namespace renriTra.Tests
{
    /// <summary>A value type that stores itself as two fields.</summary>
    public struct Pair : IArchivable
    {
        public int A;
        public double B;
        /// <summary>
        /// Load must read the fields in the same order and with the same types that Store wrote
        /// them.
        /// </summary>
        public void Store(Archive oArchive) { oArchive.Write(A); oArchive.Write(B); }
        public void Load(Archive oArchive) { oArchive.Read(out A); oArchive.Read(out B); }
    }

    /// <summary>An archivable record of primitive vectors and a BinaryFormatter value.</summary>
    public class Record : IArchivable
    {
        public List<sbyte> Int8s = new List<sbyte>();
        public List<byte> Bytes = new List<byte>();
        public List<int> Ints = new List<int>();
        public List<double> Doubles = new List<double>();
        public List<string> Strings = new List<string>();
        public List<char> Chars = new List<char>();
        public List<bool> Flags = new List<bool>();
        public List<ulong> Longs = new List<ulong>();
        public List<Pair> Pairs = new List<Pair>();
        /// <summary>
        /// Written through WriteSerializable rather than as an IArchivable.
        /// </summary>
        public object Clr;
        /// <summary>
        /// Written as an object reference, so a record that points to itself loads as a single
        /// instance.
        /// </summary>
        public Record Self;

        public void Store(Archive oArchive)
        {
            oArchive.Write(Int8s);
            oArchive.Write(Bytes);
            oArchive.Write(Ints);
            oArchive.Write(Doubles);
            oArchive.Write(Strings);
            oArchive.Write(Chars);
            oArchive.Write(Flags);
            oArchive.Write(Longs);
            oArchive.WriteValueType(Pairs);
            oArchive.WriteSerializable(Clr);
            oArchive.WriteObject(Self);
        }

        public void Load(Archive oArchive)
        {
            // Load fills the lists created by the field initializers, in the order Store wrote
            // them.
            oArchive.Read(Int8s);
            oArchive.Read(Bytes);
            oArchive.Read(Ints);
            oArchive.Read(Doubles);
            oArchive.Read(Strings);
            oArchive.Read(Chars);
            oArchive.Read(Flags);
            oArchive.Read(Longs);
            oArchive.ReadValueType(Pairs);
            oArchive.ReadSerializable(out Clr);
            oArchive.ReadObject(out Self);
        }
    }

    public class ArchiveTests
    {
        /// <summary>
        /// Every theory that uses this runs once with "binary" and once with "xml".
        /// </summary>
        public static IEnumerable<object[]> Formats()
        {
            yield return new object[] { "binary" };
            yield return new object[] { "xml" };
        }

        /// <summary>
        /// bStore is true when writing and false when reading.
        /// </summary>
        private static Archive Open(string sFormat, Stream oStream, bool bStore)
        {
            Archive oArchive = sFormat == "xml"
                ? (Archive)new XmlArchive(oStream, bStore)
                : new BinaryArchive(oStream, bStore);
            return oArchive;
        }

        private static Archive OpenBound(string sFormat, byte[] aData)
        {
            // The test host is the entry assembly, so the archive cannot find renriTra's types by
            // probing; they are bound the way a caller with another entry point would.
            Archive oArchive = Open(sFormat, new MemoryStream(aData), false);
            oArchive.BindType(typeof(Layer).FullName, typeof(Layer));
            oArchive.BindType(typeof(Signal).FullName, typeof(Signal));
            return oArchive;
        }

        /// <summary>
        /// The archive is disposed before ToArray; a MemoryStream still gives its bytes after it is
        /// closed.
        /// </summary>
        private static byte[] Store<T>(string sFormat, T oRoot) where T : class, IArchivable, new()
        {
            MemoryStream oStream = new MemoryStream();
            using (Archive oArchive = Open(sFormat, oStream, true))
            {
                oArchive.Serialize(oRoot);
            }
            return oStream.ToArray();
        }

        private static T Load<T>(string sFormat, byte[] aData) where T : class, IArchivable, new()
        {
            using (Archive oArchive = OpenBound(sFormat, aData))
            {
                return oArchive.Deserialize<T>();
            }
        }

        [Theory, MemberData(nameof(Formats))]
        public void MatrixGraphRoundTripKeepsSharedReferences(string sFormat)
        {
            // Two layers; Connect takes a layer, a target and a source, so target 0 of layer 0
            // gets source 2.
            Matrix oMatrix = new Matrix(2, 3, 4);
            oMatrix.Connect(0, 0, 2);
            oMatrix.Connect(0, 1, 2);
            oMatrix.Connect(1, 2, 3);
            // The label setters take a layer, a signal, a label slot and the text; slot 0 of
            // target 2 in layer 1 is left unset.
            oMatrix.SetSourceLabel(0, 2, 0, "Cam 2");
            oMatrix.SetTargetLabel(1, 2, 1, "Mon B");

            bool bFinished = false;
            Matrix oLoaded;
            using (Archive oArchive = OpenBound(sFormat, Store(sFormat, oMatrix)))
            {
                // The event must have fired by the end of the using block.
                oArchive.DeserializationFinished += delegate { bFinished = true; };
                oLoaded = oArchive.Deserialize<Matrix>();
            }

            Assert.True(bFinished);
            Assert.Equal(2, oLoaded.Layers.Count);
            Assert.Equal(4, oLoaded[1].SourceCount);
            Assert.Equal(2, oLoaded.GetConnectedSourceIndex(0, 0));
            Assert.Equal(3, oLoaded.GetConnectedSourceIndex(1, 2));
            // A target with no connection gives -1.
            Assert.Equal(-1, oLoaded.GetConnectedSourceIndex(0, 2));
            // One source object is shared by both targets and the layer's source list.
            Assert.Same(oLoaded.GetSource(0, 2), oLoaded.GetConnectedSource(0, 0));
            Assert.Same(oLoaded.GetSource(0, 2), oLoaded.GetConnectedSource(0, 1));
            Assert.Same(oLoaded, ((Layer)oLoaded[0]).Matrix);
            Assert.Same(oLoaded[1], ((Signal)oLoaded[1, 0]).Layer);
            Assert.Equal("Cam 2", oLoaded.GetSource(0, 2).GetLabel(0));
            Assert.Equal("Mon B", oLoaded[1, 2].GetLabel(1));
            Assert.Null(oLoaded[1, 2].GetLabel(0));
        }

        [Theory, MemberData(nameof(Formats))]
        public void PrimitiveVectorsAndSerializableValuesRoundTrip(string sFormat)
        {
            Record oRecord = new Record();
            // The values include the range ends of each type, a null string, characters that XML
            // must escape, a non-ASCII character and both infinities.
            oRecord.Int8s.AddRange(new sbyte[] { -128, -1, 0, 127 });
            oRecord.Bytes.AddRange(new byte[] { 0, 1, 255 });
            oRecord.Ints.AddRange(new[] { int.MinValue, -7, 0, int.MaxValue });
            oRecord.Doubles.AddRange(new[] { -1.5, 0.1, 1e300, double.PositiveInfinity, double.NegativeInfinity });
            oRecord.Strings.AddRange(new[] { "a", null, "x<y & \"z\"" });
            oRecord.Chars.AddRange("Hé!");
            oRecord.Flags.AddRange(new[] { true, false });
            oRecord.Longs.AddRange(new[] { 0UL, ulong.MaxValue });
            oRecord.Pairs.AddRange(new[] { new Pair { A = 1, B = 0.5 }, new Pair { A = -2, B = 3 } });
            oRecord.Clr = new DateTime(2020, 5, 6, 7, 8, 9, DateTimeKind.Utc);
            // The record refers to itself.
            oRecord.Self = oRecord;

            Record oLoaded = Load<Record>(sFormat, Store(sFormat, oRecord));

            Assert.Equal(oRecord.Int8s, oLoaded.Int8s);
            Assert.Equal(oRecord.Bytes, oLoaded.Bytes);
            Assert.Equal(oRecord.Ints, oLoaded.Ints);
            Assert.Equal(oRecord.Doubles, oLoaded.Doubles);
            Assert.Equal(oRecord.Strings, oLoaded.Strings);
            Assert.Equal(oRecord.Chars, oLoaded.Chars);
            Assert.Equal(oRecord.Flags, oLoaded.Flags);
            Assert.Equal(oRecord.Longs, oLoaded.Longs);
            Assert.Equal(oRecord.Pairs, oLoaded.Pairs);
            Assert.Equal(oRecord.Clr, oLoaded.Clr);
            Assert.Same(oLoaded, oLoaded.Self);
        }

        /// <summary>
        /// Over 1024 entries with compression allowed, vectors go zipped; the byte vectors stay
        /// empty, which XML writes as empty elements.
        /// </summary>
        [Fact]
        public void LargeVectorsRoundTripCompressedInXml()
        {
            Record oRecord = new Record();
            // 2000 entries per vector, with ints from -5000 upward in steps of 7.
            for (int i = 0; i < 2000; i++)
            {
                oRecord.Ints.Add(i * 7 - 5000);
                oRecord.Doubles.Add(i / 3.0);
            }
            MemoryStream oStream = new MemoryStream();
            using (XmlArchive oArchive = new XmlArchive(oStream, true))
            {
                oArchive.AllowCompression = true;
                oArchive.Serialize(oRecord);
            }
            byte[] aData = oStream.ToArray();
            Assert.Contains("zipped=\"True\"", System.Text.Encoding.UTF8.GetString(aData));

            // The load does not set AllowCompression, yet it still reads the zipped vectors.
            Record oLoaded = Load<Record>("xml", aData);
            Assert.Equal(oRecord.Ints, oLoaded.Ints);
            Assert.Equal(oRecord.Doubles, oLoaded.Doubles);
        }

        /// <summary>Reads what Record wrote, but expects ints where sbytes were stored.</summary>
        public class Mismatch : IArchivable
        {
            public void Store(Archive oArchive) { }
            /// <summary>
            /// The first vector Record stores is Int8s, so reading a list of ints there should fail
            /// with a message that names Int8.
            /// </summary>
            public void Load(Archive oArchive) { oArchive.Read(new List<int>()); }
        }

        [Theory, MemberData(nameof(Formats))]
        public void WrongTypeTagOnLoadThrows(string sFormat)
        {
            byte[] aData = Store(sFormat, new Record());
            ArgumentException ex = Assert.Throws<ArgumentException>(() => Load<Mismatch>(sFormat, aData));
            Assert.Contains("Int8", ex.Message);
        }

        [Theory, MemberData(nameof(Formats))]
        public void ForeignStreamIsRejectedByTheHeader(string sFormat)
        {
            // In either format, these bytes were not written by an archive.
            byte[] aData = sFormat == "xml"
                ? System.Text.Encoding.UTF8.GetBytes("<Other version=\"1\"/>")
                : new byte[80];
            Assert.Throws<InvalidDataException>(() => Load<Record>(sFormat, aData));
        }

        [Theory, MemberData(nameof(Formats))]
        public void UnknownTypeNeedsTypeResolve(string sFormat)
        {
            byte[] aData = Store(sFormat, new Matrix(1, 2, 2));

            // With no binding and no TypeResolve handler, the first unknown type, Layer, raises a
            // TypeLoadException that names it.
            using (Archive oArchive = Open(sFormat, new MemoryStream(aData), false))
            {
                TypeLoadException ex = Assert.Throws<TypeLoadException>(() => oArchive.Deserialize<Matrix>());
                Assert.Contains(typeof(Layer).FullName, ex.Message);
            }

            List<string> aAsked = new List<string>();
            Matrix oLoaded;
            // With no entry assembly, as under an unmanaged host, the names go to TypeResolve.
            Assembly oEntry = Assembly.GetEntryAssembly();
            // The entry assembly is restored in the finally block, so other tests are not
            // affected.
            Assembly.SetEntryAssembly(null);
            using (Archive oArchive = Open(sFormat, new MemoryStream(aData), false))
            {
                oArchive.TypeResolve += delegate(object oSender, Archive.TypeResolveArgs oArgs)
                {
                    aAsked.Add(oArgs.TypeName);
                    // Assigning string as the resolved type is refused with an ArgumentException.
                    Assert.Throws<ArgumentException>(() => oArgs.ArchivableType = typeof(string));
                    // Resolves the name in the assembly that holds Layer.
                    oArgs.ArchivableType = typeof(Layer).Assembly.GetType(oArgs.TypeName);
                };
                try { oLoaded = oArchive.Deserialize<Matrix>(); }
                finally { Assembly.SetEntryAssembly(oEntry); }
            }
            // Each name is asked for once; later objects of that type come from the cache.
            Assert.Equal(new[] { typeof(Layer).FullName, typeof(Signal).FullName }, aAsked);
            Assert.Equal(2, oLoaded[0].TargetCount);
        }

        [Fact]
        public void WritesOutsideSerializeOrAgainstTheModeAreRefused()
        {
            using (Archive oArchive = new BinaryArchive(new MemoryStream(), true))
            {
                // Writing outside Serialize is refused, and so is binding a type on an archive
                // opened for storing.
                Assert.Throws<InvalidOperationException>(() => oArchive.Write(1));
                Assert.Throws<ArgumentException>(() => oArchive.BindType("x", typeof(string)));
            }
            using (Archive oArchive = new BinaryArchive(new MemoryStream(new byte[80]), false))
            {
                // An archive opened for loading refuses Serialize.
                Assert.Throws<InvalidOperationException>(() => oArchive.Serialize(new Record()));
            }
        }
    }
}
