using System;
using System.Collections.Generic;
using System.IO;
using renriTra.Serialization;
using renriTra.VM;
using Xunit;

namespace renriTra.Tests
{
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
        public object Clr;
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
            oArchive.WriteSerializable(Clr);
            oArchive.WriteObject(Self);
        }

        public void Load(Archive oArchive)
        {
            oArchive.Read(Int8s);
            oArchive.Read(Bytes);
            oArchive.Read(Ints);
            oArchive.Read(Doubles);
            oArchive.Read(Strings);
            oArchive.Read(Chars);
            oArchive.Read(Flags);
            oArchive.Read(Longs);
            oArchive.ReadSerializable(out Clr);
            oArchive.ReadObject(out Self);
        }
    }

    public class ArchiveTests
    {
        public static IEnumerable<object[]> Formats()
        {
            yield return new object[] { "binary" };
            yield return new object[] { "xml" };
        }

        private static Archive Open(string sFormat, Stream oStream, bool bStore)
        {
            Archive oArchive = sFormat == "xml"
                ? (Archive)new XmlArchive(oStream, bStore)
                : new BinaryArchive(oStream, bStore);
            // The test host is the entry assembly, so the archive cannot find renriTra's types by
            // probing; the program binds them the way a caller with another entry point would.
            if (!bStore)
            {
                oArchive.BindType(typeof(Layer).FullName, typeof(Layer));
                oArchive.BindType(typeof(Signal).FullName, typeof(Signal));
            }
            return oArchive;
        }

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
            using (Archive oArchive = Open(sFormat, new MemoryStream(aData), false))
            {
                return oArchive.Deserialize<T>();
            }
        }

        [Theory, MemberData(nameof(Formats))]
        public void MatrixGraphRoundTripKeepsSharedReferences(string sFormat)
        {
            Matrix oMatrix = new Matrix(2, 3, 4);
            oMatrix.Connect(0, 0, 2);
            oMatrix.Connect(0, 1, 2);
            oMatrix.Connect(1, 2, 3);
            oMatrix.SetSourceLabel(0, 2, 0, "Cam 2");
            oMatrix.SetTargetLabel(1, 2, 1, "Mon B");

            bool bFinished = false;
            Matrix oLoaded;
            using (Archive oArchive = Open(sFormat, new MemoryStream(Store(sFormat, oMatrix)), false))
            {
                oArchive.DeserializationFinished += delegate { bFinished = true; };
                oLoaded = oArchive.Deserialize<Matrix>();
            }

            Assert.True(bFinished);
            Assert.Equal(2, oLoaded.Layers.Count);
            Assert.Equal(4, oLoaded[1].SourceCount);
            Assert.Equal(2, oLoaded.GetConnectedSourceIndex(0, 0));
            Assert.Equal(3, oLoaded.GetConnectedSourceIndex(1, 2));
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
            oRecord.Int8s.AddRange(new sbyte[] { -128, -1, 0, 127 });
            oRecord.Bytes.AddRange(new byte[] { 0, 1, 255 });
            oRecord.Ints.AddRange(new[] { int.MinValue, -7, 0, int.MaxValue });
            oRecord.Doubles.AddRange(new[] { -1.5, 0.1, 1e300 });
            oRecord.Strings.AddRange(new[] { "a", null, "x<y & \"z\"" });
            oRecord.Chars.AddRange("Hé!");
            oRecord.Flags.AddRange(new[] { true, false });
            oRecord.Longs.AddRange(new[] { 0UL, ulong.MaxValue });
            oRecord.Clr = new DateTime(2020, 5, 6, 7, 8, 9, DateTimeKind.Utc);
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
            Assert.Equal(oRecord.Clr, oLoaded.Clr);
            Assert.Same(oLoaded, oLoaded.Self);
        }
    }
}
