/*
 * Writes and reads a tagged binary stream. Each value is preceded by an Int32 type tag, and each
 * collection by a tag with the Vector flag plus an Int32 count; the stream opens with a fixed
 * 66-byte header. In storing mode only the BinaryWriter exists, and in loading mode only the
 * BinaryReader, both over the base class's stream. Object graphs are flattened through
 * m_oStoringTable on write and rebuilt through m_oLoadingTable on read, so each reference instance
 * is written once and later occurrences carry only its Int64 ID. A stream must be read back by the
 * same sequence of calls, in the same order, that wrote it, since the reader relies on that order
 * and checks only the tags.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;

using renriTra;

namespace renriTra.Serialization
{
	/// <summary>
	/// Binary archive to serialize using Archivable interface
	/// </summary>
	public class BinaryArchive : Archive
	{
		/// <summary>
		/// Version number written into every header; ReadHeader keeps the value it finds in
		/// m_nCurrentVersion rather than comparing it with this one.
		/// </summary>
		private const int ArchiveVersion = 1;

		/// <summary>
		/// Marker written at the very start of an archive; ReadHeader throws InvalidDataException
		/// unless Tools.ArrayCompareDeep reports the first bytes read as equal to it by returning
		/// 0.
		/// </summary>
		private static readonly byte[] ArchiveType = new byte[2] { 172, 187 };

		private BinaryWriter m_oWriter;

		private BinaryReader m_oReader;

        /// <summary>
        /// Starts as ArchiveVersion and is replaced by the version read from the stream in
        /// ReadHeader.
        /// </summary>
        private int m_nCurrentVersion = ArchiveVersion;

		public BinaryArchive(Stream oStream, bool bStore) : base(oStream, bStore)
		{
			// Only the writer or only the reader is created, chosen by bStore, and the other field
			// stays null, so an instance works in one direction only.
			if (bStore)
			{
				m_oWriter = new BinaryWriter(m_oStream);
			}
			else
			{
				m_oReader = new BinaryReader(m_oStream);
			}
		}

		protected override EType ReadType()
		{
			// Tags are plain four-byte Int32 values, so a combined tag such as Vector | Int32
			// comes back as the same OR-ed integer that WriteType wrote.
			return (EType)m_oReader.ReadInt32();
		}

		protected override void WriteType(EType eType)
		{
			m_oWriter.Write((int)eType);
		}

		/// <summary>
		/// The header is the marker bytes, the Int32 version and 60 padding bytes, 66 bytes in all;
		/// ReadHeader consumes exactly the same amount, so a change to the padding size has to be
		/// made in both methods together.
		/// </summary>
		protected override void WriteHeader()
		{
			AssertIsStoring(true);
			m_oWriter.Write(ArchiveType, 0, ArchiveType.Length);
			m_oWriter.Write(ArchiveVersion);
			// A new array is zero-filled, so the padding is always 60 zero bytes.
			byte[] buffer = new byte[60];
			m_oWriter.Write(buffer, 0, buffer.Length);
		}

		protected override void WriteFooter()
		{
		}

		/// <summary>
		/// The reads mirror WriteHeader step for step: the marker first, then the version, then the
		/// padding.
		/// </summary>
		protected override void ReadHeader()
		{
			AssertIsStoring(false);
			byte[] aArchiveType = m_oReader.ReadBytes(ArchiveType.Length);
			if (Tools.ArrayCompareDeep(aArchiveType, ArchiveType) != 0)
			{
				throw new InvalidDataException("Invalid archive type");
			}
			m_nCurrentVersion = m_oReader.ReadInt32();
			// The 60 padding bytes are skipped without being checked.
			m_oReader.ReadBytes(60);
		}

		protected override void ReadFooter()
		{
		}

		/// <summary>
		/// A string slot holds either a lone Null tag or a String tag followed by the
		/// BinaryWriter's length-prefixed string, so null round-trips; any other tag fails
		/// AssertIsType.
		/// </summary>
		public override void Read(out string value)
		{
			AssertIsStoring(false);
			EType cType = ReadType();
			if (cType == EType.Null)
			{
				value = null;
				return;
			}
			AssertIsType(EType.String, cType);
			value = m_oReader.ReadString();
		}

		/// <summary>
		/// Unlike the primitive collections, each element here carries its own tag through Read(out
		/// string), so null entries survive the round trip.
		/// </summary>
		public override void Read(ICollection<string> value)
		{
			AssertIsStoring(false);
			AssertReadType(EType.Vector | EType.String);
			AssertCollectionWriteable(value);
			// The count is read before the target is cleared; a count of 0, or a negative one,
			// skips the loop and leaves the collection empty.
			int nCount = m_oReader.ReadInt32();
			value.Clear();
			while (nCount > 0)
			{
				Read(out string item);
				value.Add(item);
				nCount--;
			}
		}

		public override void Read(out sbyte value)
		{
			AssertIsStoring(false);
			AssertReadType(EType.Int8);
			value = m_oReader.ReadSByte();
		}

		/// <summary>
		/// Primitive collection elements are raw values with no per-element tag, read back to back
		/// nCount times; a stored count of 3, for example, consumes exactly three bytes here.
		/// </summary>
		public override void Read(ICollection<sbyte> value)
		{
			AssertIsStoring(false);
			AssertReadType(EType.Vector | EType.Int8);
			AssertCollectionWriteable(value);
			int nCount = m_oReader.ReadInt32();
			value.Clear();
			while (nCount > 0)
			{
				value.Add(m_oReader.ReadSByte());
				nCount--;
			}
		}

		public override void Read(out short value)
		{
			AssertIsStoring(false);
			AssertReadType(EType.Int16);
			value = m_oReader.ReadInt16();
		}

		public override void Read(ICollection<short> value)
		{
			AssertIsStoring(false);
			AssertReadType(EType.Vector | EType.Int16);
			AssertCollectionWriteable(value);
			int nCount = m_oReader.ReadInt32();
			value.Clear();
			while (nCount > 0)
			{
				value.Add(m_oReader.ReadInt16());
				nCount--;
			}
		}

		public override void Read(out int value)
		{
			AssertIsStoring(false);
			AssertReadType(EType.Int32);
			value = m_oReader.ReadInt32();
		}

		public override void Read(ICollection<int> value)
		{
			AssertIsStoring(false);
			AssertReadType(EType.Vector | EType.Int32);
			AssertCollectionWriteable(value);
			int nCount = m_oReader.ReadInt32();
			value.Clear();
			while (nCount > 0)
			{
				value.Add(m_oReader.ReadInt32());
				nCount--;
			}
		}

		public override void Read(out long value)
		{
			AssertIsStoring(false);
			AssertReadType(EType.Int64);
			value = m_oReader.ReadInt64();
		}

		public override void Read(ICollection<long> value)
		{
			AssertIsStoring(false);
			AssertReadType(EType.Vector | EType.Int64);
			AssertCollectionWriteable(value);
			int nCount = m_oReader.ReadInt32();
			value.Clear();
			while (nCount > 0)
			{
				value.Add(m_oReader.ReadInt64());
				nCount--;
			}
		}

		public override void Read(out byte value)
		{
			AssertIsStoring(false);
			AssertReadType(EType.UInt8);
			value = m_oReader.ReadByte();
		}

		public override void Read(ICollection<byte> value)
		{
			AssertIsStoring(false);
			AssertReadType(EType.Vector | EType.UInt8);
			AssertCollectionWriteable(value);
			int nCount = m_oReader.ReadInt32();
			value.Clear();
			while (nCount > 0)
			{
				value.Add(m_oReader.ReadByte());
				nCount--;
			}
		}

		public override void Read(out ushort value)
		{
			AssertIsStoring(false);
			AssertReadType(EType.UInt16);
			value = m_oReader.ReadUInt16();
		}

		/// <summary>
		/// Each element consumes two bytes, matching the two bytes the writer emits for each item.
		/// </summary>
		public override void Read(ICollection<ushort> value)
		{
			AssertIsStoring(false);
			AssertReadType(EType.Vector | EType.UInt16);
			AssertCollectionWriteable(value);
			int nCount = m_oReader.ReadInt32();
			value.Clear();
			while (nCount > 0)
			{
				value.Add(m_oReader.ReadUInt16());
				nCount--;
			}
		}

		public override void Read(out uint value)
		{
			AssertIsStoring(false);
			AssertReadType(EType.UInt32);
			value = m_oReader.ReadUInt32();
		}

		public override void Read(ICollection<uint> value)
		{
			AssertIsStoring(false);
			AssertReadType(EType.Vector | EType.UInt32);
			AssertCollectionWriteable(value);
			int nCount = m_oReader.ReadInt32();
			value.Clear();
			while (nCount > 0)
			{
				value.Add(m_oReader.ReadUInt32());
				nCount--;
			}
		}

		public override void Read(out ulong value)
		{
			AssertIsStoring(false);
			AssertReadType(EType.UInt64);
			value = m_oReader.ReadUInt64();
		}

		public override void Read(ICollection<ulong> value)
		{
			AssertIsStoring(false);
			AssertReadType(EType.Vector | EType.UInt64);
			AssertCollectionWriteable(value);
			int nCount = m_oReader.ReadInt32();
			value.Clear();
			while (nCount > 0)
			{
				value.Add(m_oReader.ReadUInt64());
				nCount--;
			}
		}

		/// <summary>
		/// ReadChar decodes one character in the reader's encoding, UTF-8 by default, so it may
		/// consume more than one byte.
		/// </summary>
		public override void Read(out char value)
		{
			AssertIsStoring(false);
			AssertReadType(EType.Char);
			value = m_oReader.ReadChar();
		}

		public override void Read(ICollection<char> value)
		{
			AssertIsStoring(false);
			AssertReadType(EType.Vector | EType.Char);
			AssertCollectionWriteable(value);
			int nCount = m_oReader.ReadInt32();
			value.Clear();
			while (nCount > 0)
			{
				value.Add(m_oReader.ReadChar());
				nCount--;
			}
		}

		public override void Read(out bool value)
		{
			AssertIsStoring(false);
			AssertReadType(EType.Boolean);
			value = m_oReader.ReadBoolean();
		}

		public override void Read(ICollection<bool> value)
		{
			AssertIsStoring(false);
			AssertReadType(EType.Vector | EType.Boolean);
			AssertCollectionWriteable(value);
			int nCount = m_oReader.ReadInt32();
			value.Clear();
			while (nCount > 0)
			{
				value.Add(m_oReader.ReadBoolean());
				nCount--;
			}
		}

		public override void Read(out float value)
		{
			AssertIsStoring(false);
			AssertReadType(EType.Single);
			value = m_oReader.ReadSingle();
		}

		public override void Read(ICollection<float> value)
		{
			AssertIsStoring(false);
			AssertReadType(EType.Vector | EType.Single);
			AssertCollectionWriteable(value);
			int nCount = m_oReader.ReadInt32();
			value.Clear();
			while (nCount > 0)
			{
				value.Add(m_oReader.ReadSingle());
				nCount--;
			}
		}

		public override void Read(out double value)
		{
			AssertIsStoring(false);
			AssertReadType(EType.Double);
			value = m_oReader.ReadDouble();
		}

		public override void Read(ICollection<double> value)
		{
			AssertIsStoring(false);
			AssertReadType(EType.Vector | EType.Double);
			AssertCollectionWriteable(value);
			int nCount = m_oReader.ReadInt32();
			value.Clear();
			while (nCount > 0)
			{
				value.Add(m_oReader.ReadDouble());
				nCount--;
			}
		}

		/// <summary>
		/// The layout matches WriteObject: either a Null tag, or a ReferenceType tag and an Int64
		/// ID followed by the object's own data only when that ID has not yet been seen in this
		/// load.
		/// </summary>
		public override void ReadObject<T>(out T value)
		{
			AssertIsStoring(false);
			EType cType = ReadType();
			if (cType == EType.Null)
			{
				value = default(T);
				return;
			}
			AssertIsType(EType.ReferenceType, cType);
			long lObjectID = m_oReader.ReadInt64();
			object oObject = m_oLoadingTable.GetObject(lObjectID);
			if (oObject == null)
			{
				// The new instance is registered before Load runs, so a reference back to it read
				// during its own Load resolves to this same object instead of creating another.
				value = Activator.CreateInstance<T>();
				m_oLoadingTable.EnterObject(lObjectID, value);
				value.Load(this);
				return;
			}
			// The ID is already known, so the earlier instance is reused; if it is not a T, the
			// as-cast yields null and InvalidDataException is thrown.
			value = oObject as T;
			if (value == null)
			{
				throw new InvalidDataException("Object type mismatch");
			}
		}

		/// <summary>
		/// Each element goes through ReadObject, so elements may be null or repeat an instance that
		/// is already loaded.
		/// </summary>
		public override void ReadObject<T>(ICollection<T> value)
		{
			AssertIsStoring(false);
			AssertReadType(EType.Vector | EType.ReferenceType);
			AssertCollectionWriteable(value);
			int nCount = m_oReader.ReadInt32();
			value.Clear();
			while (nCount > 0)
			{
				ReadObject(out T item);
				value.Add(item);
				nCount--;
			}
		}

		/// <summary>
		/// Value types have no ID and no Null tag: each is a ValueType tag followed directly by its
		/// own Load data, applied to a fresh default(T).
		/// </summary>
		public override void ReadValueType<T>(out T value)
		{
			AssertIsStoring(false);
			AssertReadType(EType.ValueType);
			value = default(T);
			value.Load(this);
		}

		public override void ReadValueType<T>(ICollection<T> value)
		{
			AssertIsStoring(false);
			AssertReadType(EType.Vector | EType.ValueType);
			AssertCollectionWriteable(value);
			int nCount = m_oReader.ReadInt32();
			value.Clear();
			while (nCount > 0)
			{
				ReadValueType(out T item);
				value.Add(item);
				nCount--;
			}
		}

		/// <summary>
		/// On the first sight of an ID, the BinaryFormatter reads its payload straight from
		/// m_oStream right after the ID and the result is registered afterwards; later occurrences
		/// return the instance already in m_oLoadingTable.
		/// </summary>
		public override void ReadSerializable(out object value)
		{
			AssertIsStoring(false);
			EType cType = ReadType();
			if (cType == EType.Null)
			{
				value = null;
				return;
			}
			AssertIsType(EType.ClrSerializable, cType);
			long lObjectID = m_oReader.ReadInt64();
			object oObject = m_oLoadingTable.GetObject(lObjectID);
			if (oObject == null)
			{
				BinaryFormatter binaryFormatter = new BinaryFormatter();
				value = binaryFormatter.Deserialize(m_oStream);
				m_oLoadingTable.EnterObject(lObjectID, value);
			}
			else
			{
				value = oObject;
			}
		}

		/// <summary>
		/// Unlike ReadObject, the concrete type comes from the stream. For a new ID its full name
		/// follows the ID, ResolveType turns it into a Type, and Activator.CreateInstance builds
		/// it, which needs a public parameterless constructor.
		/// </summary>
		public override void ReadVirtual<T>(out T value)
		{
			AssertIsStoring(false);
			EType cType = ReadType();
			if (cType == EType.Null)
			{
				value = default(T);
				return;
			}
			AssertIsType(EType.Interface, cType);
			long lObjectID = m_oReader.ReadInt64();
			object oObject = m_oLoadingTable.GetObject(lObjectID);
			if (oObject == null)
			{
				string typeName = m_oReader.ReadString();
				Type type = ResolveType(typeName);
				if (type == null)
				{
					throw new TypeLoadException("Type " + typeName + " could not be resolved");
				}
				// The instance must be assignable to T and must implement IArchivable; either
				// failure throws before it is registered.
				value = (Activator.CreateInstance(type) as T);
				if (value == null)
				{
					throw new InvalidDataException("Object type mismatch");
				}
				if (!(value is IArchivable archivable))
				{
					throw new InvalidDataException("Object does not implement IArchivable");
				}
				// Registering before Load lets self-references met during Load resolve to this
				// instance, as in ReadObject.
				m_oLoadingTable.EnterObject(lObjectID, value);
				archivable.Load(this);
				return;
			}
			value = (oObject as T);
			if (value == null)
			{
				throw new InvalidDataException("Object type mismatch");
			}
		}

		public override void ReadVirtual<T>(ICollection<T> value)
		{
			AssertIsStoring(false);
			AssertReadType(EType.Vector | EType.Interface);
			AssertCollectionWriteable(value);
			int nCount = m_oReader.ReadInt32();
			value.Clear();
			while (nCount > 0)
			{
				ReadVirtual(out T item);
				value.Add(item);
				nCount--;
			}
		}

		/// <summary>
		/// Null is written as a lone tag with no payload; this is what lets Read(out string) return
		/// null.
		/// </summary>
		public override void Write(string value)
		{
			AssertIsStoring(true);
			if (value == null)
			{
				WriteType(EType.Null);
				return;
			}
			WriteType(EType.String);
			m_oWriter.Write(value);
		}

		public override void Write(ICollection<string> value)
		{
			AssertIsStoring(true);
			WriteType(EType.Vector | EType.String);
			m_oWriter.Write(value.Count);
			foreach (string item in value)
			{
				Write(item);
			}
		}

		public override void Write(sbyte value)
		{
			AssertIsStoring(true);
			WriteType(EType.Int8);
			m_oWriter.Write(value);
		}

		/// <summary>
		/// The count written here is the number of raw values the matching Read loop consumes, so
		/// it must equal the number of elements enumerated.
		/// </summary>
		public override void Write(ICollection<sbyte> value)
		{
			AssertIsStoring(true);
			WriteType(EType.Vector | EType.Int8);
			m_oWriter.Write(value.Count);
			foreach (sbyte item in value)
			{
				m_oWriter.Write(item);
			}
		}

		public override void Write(short value)
		{
			AssertIsStoring(true);
			WriteType(EType.Int16);
			m_oWriter.Write(value);
		}

		public override void Write(ICollection<short> value)
		{
			AssertIsStoring(true);
			WriteType(EType.Vector | EType.Int16);
			m_oWriter.Write(value.Count);
			foreach (short item in value)
			{
				m_oWriter.Write(item);
			}
		}

		public override void Write(int value)
		{
			AssertIsStoring(true);
			WriteType(EType.Int32);
			m_oWriter.Write(value);
		}

		public override void Write(ICollection<int> value)
		{
			AssertIsStoring(true);
			WriteType(EType.Vector | EType.Int32);
			m_oWriter.Write(value.Count);
			foreach (int item in value)
			{
				m_oWriter.Write(item);
			}
		}

		public override void Write(long value)
		{
			AssertIsStoring(true);
			WriteType(EType.Int64);
			m_oWriter.Write(value);
		}

		public override void Write(ICollection<long> value)
		{
			AssertIsStoring(true);
			WriteType(EType.Vector | EType.Int64);
			m_oWriter.Write(value.Count);
			foreach (long item in value)
			{
				m_oWriter.Write(item);
			}
		}

		public override void Write(byte value)
		{
			AssertIsStoring(true);
			WriteType(EType.UInt8);
			m_oWriter.Write(value);
		}

		public override void Write(ICollection<byte> value)
		{
			AssertIsStoring(true);
			WriteType(EType.Vector | EType.UInt8);
			m_oWriter.Write(value.Count);
			foreach (byte item in value)
			{
				m_oWriter.Write(item);
			}
		}

		public override void Write(ushort value)
		{
			AssertIsStoring(true);
			WriteType(EType.UInt16);
			m_oWriter.Write(value);
		}

		public override void Write(ICollection<ushort> value)
		{
			AssertIsStoring(true);
			WriteType(EType.Vector | EType.UInt16);
			m_oWriter.Write(value.Count);
			foreach (ushort item in value)
			{
				// The cast keeps the same two bytes, so ReadUInt16 recovers the original value;
				// for example, 65535 is written as -1 and reads back as 65535.
				m_oWriter.Write((short)item);
			}
		}

		public override void Write(uint value)
		{
			AssertIsStoring(true);
			WriteType(EType.UInt32);
			m_oWriter.Write(value);
		}

		public override void Write(ICollection<uint> value)
		{
			AssertIsStoring(true);
			WriteType(EType.Vector | EType.UInt32);
			m_oWriter.Write(value.Count);
			foreach (uint item in value)
			{
				m_oWriter.Write(item);
			}
		}

		public override void Write(ulong value)
		{
			AssertIsStoring(true);
			WriteType(EType.UInt64);
			m_oWriter.Write(value);
		}

		public override void Write(ICollection<ulong> value)
		{
			AssertIsStoring(true);
			WriteType(EType.Vector | EType.UInt64);
			m_oWriter.Write(value.Count);
			foreach (ulong item in value)
			{
				m_oWriter.Write(item);
			}
		}

		public override void Write(char value)
		{
			AssertIsStoring(true);
			WriteType(EType.Char);
			m_oWriter.Write(value);
		}

		public override void Write(ICollection<char> value)
		{
			AssertIsStoring(true);
			WriteType(EType.Vector | EType.Char);
			m_oWriter.Write(value.Count);
			foreach (char item in value)
			{
				m_oWriter.Write(item);
			}
		}

		public override void Write(bool value)
		{
			AssertIsStoring(true);
			WriteType(EType.Boolean);
			m_oWriter.Write(value);
		}

		public override void Write(ICollection<bool> value)
		{
			AssertIsStoring(true);
			WriteType(EType.Vector | EType.Boolean);
			m_oWriter.Write(value.Count);
			foreach (bool item in value)
			{
				m_oWriter.Write(item);
			}
		}

		public override void Write(float value)
		{
			AssertIsStoring(true);
			WriteType(EType.Single);
			m_oWriter.Write(value);
		}

		public override void Write(ICollection<float> value)
		{
			AssertIsStoring(true);
			WriteType(EType.Vector | EType.Single);
			m_oWriter.Write(value.Count);
			foreach (float item in value)
			{
				m_oWriter.Write(item);
			}
		}

		public override void Write(double value)
		{
			AssertIsStoring(true);
			WriteType(EType.Double);
			m_oWriter.Write(value);
		}

		public override void Write(ICollection<double> value)
		{
			AssertIsStoring(true);
			WriteType(EType.Vector | EType.Double);
			m_oWriter.Write(value.Count);
			foreach (double item in value)
			{
				m_oWriter.Write(item);
			}
		}

		/// <summary>
		/// EnterObject assigns the ID and reports whether the instance is new, and Store runs only
		/// the first time. If A refers to B and B back to A, A gets ID 1 and B gets ID 2, and the
		/// inner reference to A is written as just the tag and ID 1, so the recursion ends.
		/// </summary>
		public override void WriteObject<T>(T value)
		{
			AssertIsStoring(true);
			if (value == null)
			{
				WriteType(EType.Null);
				return;
			}
			bool bFirstTime;
			long lObjectID = m_oStoringTable.EnterObject(value, out bFirstTime);
			WriteType(EType.ReferenceType);
			m_oWriter.Write(lObjectID);
			if (bFirstTime)
			{
				value.Store(this);
			}
		}

		public override void WriteObject<T>(ICollection<T> value)
		{
			AssertIsStoring(true);
			WriteType(EType.Vector | EType.ReferenceType);
			m_oWriter.Write(value.Count);
			foreach (T item in value)
			{
				WriteObject(item);
			}
		}

		/// <summary>
		/// Value types get no identity tracking, so every occurrence is written in full.
		/// </summary>
		public override void WriteValueType<T>(T value)
		{
			AssertIsStoring(true);
			WriteType(EType.ValueType);
			value.Store(this);
		}

		public override void WriteValueType<T>(ICollection<T> value)
		{
			AssertIsStoring(true);
			WriteType(EType.Vector | EType.ValueType);
			m_oWriter.Write(value.Count);
			foreach (T item in value)
			{
				WriteValueType(item);
			}
		}

		/// <summary>
		/// Both argument checks run before anything is written, so a rejected value leaves the
		/// stream untouched; on first occurrence the BinaryFormatter payload follows the ID
		/// directly in m_oStream.
		/// </summary>
		public override void WriteSerializable(object value)
		{
			AssertIsStoring(true);
			if (value == null)
			{
				WriteType(EType.Null);
				return;
			}
			if (value is IArchivable)
			{
				throw new ArgumentException("Argument implements IArchivable: Use WriteObject<T>(T) overload!", "value");
			}
			if (!value.GetType().IsSerializable)
			{
				throw new ArgumentException("Argument is not marked as Serializable", "value");
			}
			bool bFirstTime;
			long lObjectID = m_oStoringTable.EnterObject(value, out bFirstTime);
			WriteType(EType.ClrSerializable);
			m_oWriter.Write(lObjectID);
			if (bFirstTime)
			{
				BinaryFormatter binaryFormatter = new BinaryFormatter();
				binaryFormatter.Serialize(m_oStream, value);
			}
		}

		/// <summary>
		/// The layout is the Interface tag and the ID, then, only the first time, the runtime
		/// type's FullName and the object's Store data, which is the order ReadVirtual consumes
		/// them.
		/// </summary>
		public override void WriteVirtual<T>(T value)
		{
			AssertIsStoring(true);
			if (value == null)
			{
				WriteType(EType.Null);
				return;
			}
			bool bFirstTime;
			long lObjectID = m_oStoringTable.EnterObject(value, out bFirstTime);
			WriteType(EType.Interface);
			m_oWriter.Write(lObjectID);
			if (bFirstTime)
			{
				Type type = value.GetType();
				m_oWriter.Write(type.FullName);
				if (!(value is IArchivable archivable))
				{
					throw new ArgumentException("Object does not implement IArchivable");
				}
				archivable.Store(this);
			}
		}

		public override void WriteVirtual<T>(ICollection<T> value)
		{
			AssertIsStoring(true);
			WriteType(EType.Vector | EType.Interface);
			m_oWriter.Write(value.Count);
			foreach (T item in value)
			{
				WriteVirtual(item);
			}
		}

		/// <summary>
		/// A bare Null tag, which the string, object, serializable and virtual readers turn into
		/// null or default.
		/// </summary>
		public override void WriteNull()
		{
			AssertIsStoring(true);
			WriteType(EType.Null);
		}

		/// <summary>
		/// Base cleanup runs first and then the reader or writer is closed; nulling the fields
		/// makes a repeated Dispose skip them.
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();
			if (m_oReader != null)
			{
				m_oReader.Close();
				m_oReader = null;
			}
			if (m_oWriter != null)
			{
				m_oWriter.Close();
				m_oWriter = null;
			}
		}
	}
}
