/*
 * Defines the base for a two-way archive that is built for either storing or loading, and the
 * subclass supplies the stream format through the abstract Read, Write, header, footer and
 * type-tag members. A public Serialize or Deserialize call brackets one operation: it sets the
 * in-operation flag, writes or reads a header, transfers the root object and then the footer.
 * Every dictionary helper checks the storing mode and that flag first. While loading, stored type
 * names are turned into types through a bound map, a cache, assembly probing and finally the
 * TypeResolve event. When a load completes, DeserializationFinished is raised.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Reflection;

namespace renriTra.Serialization
{
	
	public abstract class Archive : IDisposable
	{
		#region Internals
		
		/// <summary>
		/// Tags that subclasses write with WriteType and read back with ReadType; AssertReadType
		/// compares a read tag against the expected one.
		/// </summary>
		protected enum EType
		{
			None = 0x00000000,
			String = 0x00000001,
			Int8 = 0x00000002,
			Int16 = 0x00000003,
			Int32 = 0x00000004,
			Int64 = 0x00000005,
			UInt8 = 0x00000006,
			UInt16 = 0x00000007,
			UInt32 = 0x00000008,
			UInt64 = 0x00000009,
			Char = 0x0000000A,
			Boolean = 0x0000000B,
			Single = 0x0000000C,
			Double = 0x0000000D,
			ValueType = 0x0000000E,
			ReferenceType = 0x0000000F,
			Null = 0x00000010,
			ClrSerializable = 0x00000011,
			Interface = 0x00000012,
			Vector = 0x10000000,
			VectorString = Vector | String,
			VectorInt8 = Vector | Int8,
			VectorInt16 = Vector | Int16,
			VectorInt32 = Vector | Int32,
			VectorInt64 = Vector | Int64,
			VectorUInt8 = Vector | UInt8,
			VectorUInt16 = Vector | UInt16,
			VectorUInt32 = Vector | UInt32,
			VectorUInt64 = Vector | UInt64,
			VectorChar = Vector | Char,
			VectorBoolean = Vector | Boolean,
			VectorSingle = Vector | Single,
			VectorDouble = Vector | Double,
			VectorValueType = Vector | ValueType,
			VectorReferenceType = Vector | ReferenceType,
			VectorInterface = Vector | Interface,
		}
		
		#endregion
		
		#region Events
		
		private EventHandler<TypeResolveArgs> m_oTypeResolve;
		private EventHandler<EventArgs> m_oDeserializationFinished;
		
		/// <summary>
		/// Encountered during deserialization, may bind a type when the archive fails to resolve it,
		/// either because it lacks the type in its type dictionary, or because no compatible type
		/// could be located.
		/// </summary>
		public event EventHandler<TypeResolveArgs> TypeResolve
		{
			// Subscribers are combined without a lock: the loop re-reads the field and retries
			// until CompareExchange confirms no other thread replaced the delegate between the
			// read and the swap.
			add
			{
				EventHandler<TypeResolveArgs> oOldValue;
				EventHandler<TypeResolveArgs> oNewValue;

				do
				{
					oOldValue = m_oTypeResolve;
					oNewValue = (EventHandler<TypeResolveArgs>) Delegate.Combine( oOldValue, value );
				}
				while( System.Threading.Interlocked.CompareExchange( ref m_oTypeResolve, oNewValue, oOldValue ) != oOldValue );
			}
			// Same retry loop as add, using Delegate.Remove so a concurrent subscribe or
			// unsubscribe is never lost.
			remove
			{
				EventHandler<TypeResolveArgs> oOldValue;
				EventHandler<TypeResolveArgs> oNewValue;

				do
				{
					oOldValue = m_oTypeResolve;
					oNewValue = (EventHandler<TypeResolveArgs>) Delegate.Remove( oOldValue, value );
				}
				while( System.Threading.Interlocked.CompareExchange( ref m_oTypeResolve, oNewValue, oOldValue ) != oOldValue );
			}
		}
		
		/// <summary>
		/// Raised at the end of an Archive::Deserialize node, informing subscribers
		/// that all such callbacks have been processed. Subscribers may use this
		/// information to perform any kind of post-processing at their discretion.
		/// </summary>
		public event EventHandler<EventArgs> DeserializationFinished
		{
			// Same lock-free retry pattern as TypeResolve.
			add
			{
				EventHandler<EventArgs> oOldValue;
				EventHandler<EventArgs> oNewValue;

				do
				{
					oOldValue = m_oDeserializationFinished;
					oNewValue = (EventHandler<EventArgs>) Delegate.Combine( oOldValue, value );
				}
				while( System.Threading.Interlocked.CompareExchange( ref m_oDeserializationFinished, oNewValue, oOldValue ) != oOldValue );
			}
			remove
			{
				EventHandler<EventArgs> oOldValue;
				EventHandler<EventArgs> oNewValue;

				do
				{
					oOldValue = m_oDeserializationFinished;
					oNewValue = (EventHandler<EventArgs>) Delegate.Remove( oOldValue, value );
				}
				while( System.Threading.Interlocked.CompareExchange( ref m_oDeserializationFinished, oNewValue, oOldValue ) != oOldValue );
			}
		}
		
		/// <summary>
		/// Provides the type resolve event data for TypeResolveEventHandler.
		/// </summary>
		public class TypeResolveArgs : EventArgs
		{
			public readonly string TypeName;
			private Type m_tArchivable;

			/// <summary>
			/// The type to be mapped to the type name.
			/// </summary>
			public Type ArchivableType
			{
				get { return m_tArchivable; }
				// Only a class implementing IArchivable is accepted, so a handler cannot bind
				// null, a struct or an interface; if no handler sets it, the property stays null
				// and ResolveType reports no type.
				set
				{
					if( value == null )
						throw new ArgumentNullException();
					if( !IsArchivableType( value ) )
						throw new ArgumentException( "Argument type must implement IArchivable" );
					if( !value.IsClass )
						throw new ArgumentException( "Argument must be a class type" );
					m_tArchivable = value;
				}
			}

			public TypeResolveArgs( string sTypeName )
			{
				TypeName = sTypeName;
			}
		}

		/// <summary>
		/// Raised synchronously by ResolveType; handlers answer by setting ArchivableType on the
		/// same args object.
		/// </summary>
		protected virtual void OnTypeResolve( TypeResolveArgs oArgs )
		{
			if (m_oTypeResolve != null)
			{
				m_oTypeResolve(this, oArgs);
			}
		}
		
		protected virtual void OnDeserializationFinished( EventArgs oArgs )
		{
			if (m_oDeserializationFinished != null)
			{
				m_oDeserializationFinished(this, oArgs);
			}
		}
		
		#endregion
		
		#region State
		
		/// <summary>
		/// Fixed by the constructor; AssertIsStoring compares each call's direction against it.
		/// </summary>
		protected bool m_bStoring;
		
		protected Stream m_oStream;
		
		/// <summary>
		/// Explicit bindings from BindType, always consulted before the cache so a binding wins
		/// over an earlier automatic resolution.
		/// </summary>
		protected IDictionary<string, Type> m_dicTypeMap;
		/// <summary>
		/// Holds only successful resolutions, so a name that failed is probed and raises
		/// TypeResolve again on every lookup.
		/// </summary>
		protected IDictionary<string, Type> m_dicTypeCache;
		
		protected bool m_bShallow = false;
		
		/// <summary>
		/// True only between the Start and End helpers; it blocks nested Serialize or Deserialize
		/// calls and makes stray Read or Write calls fail.
		/// </summary>
		protected bool m_bInSerializationOperation = false;
		
		#endregion
		
		#region Assertions
		protected void AssertReadType( EType eType )
		{
			AssertIsType( eType, ReadType() );
		}
		
		protected void AssertIsType( EType eExpected, EType ePresent )
		{
			if( ePresent != eExpected )
				throw new ArgumentException( string.Format( "Expected type {0}, found type {1}", eExpected, ePresent ) );
		}
		
		/// <summary>
		/// Both conditions must hold: the direction must match the archive's mode, and a Serialize
		/// or Deserialize call must be in progress.
		/// </summary>
		protected void AssertIsStoring( bool value )
		{
			if( m_bStoring != value )
				throw new InvalidOperationException( "Store operation while loading or load operation while storing" );
			if( !m_bInSerializationOperation )
				throw new InvalidOperationException( "Store or Load operation outside of a Serialize or Deserialize call" );
		}

		protected void AssertCollectionNotNull<T>( ICollection<T> value )
		{
			if( value == null )
				throw new ArgumentNullException( "value" );
		}
		
		/// <summary>
		/// Read helpers fill the caller's collection in place, so it must be non-null and not
		/// read-only.
		/// </summary>
		protected void AssertCollectionWriteable<T>( ICollection<T> value )
		{
			AssertCollectionNotNull( value );
			if( value.IsReadOnly )
				throw new ArgumentException( "Collection must be writeable", "value" );
		}
		#endregion
		
		#region ctor/dtor
		
		public Archive( Stream oStream, bool bStore )
		{
			if( oStream == null )
				throw new ArgumentNullException( "oStream" );
			m_bStoring = bStore;
			m_oStream = oStream;
			// The code treats a null from either map's indexer as a miss, as ResolveType shows.
			m_dicTypeMap = new renriTra.Collections.ReferenceHash<string, Type>( );
			m_dicTypeCache = new renriTra.Collections.ReferenceHash<string, Type>();
			// Only the table for the chosen direction is created; the other stays null for the
			// archive's lifetime.
			if( bStore )
				m_oStoringTable = new ObjectStoringTable();
			else
				m_oLoadingTable = new ObjectLoadingTable();
		}

		~Archive()
		{ Dispose(); }
		
		#endregion
		
		#region Type handling

		/// <summary>
		/// Builds an assembly-qualified name such as "Ns.Foo, &lt;assembly full name&gt;";
		/// throwOnError is false, so an unknown name yields null, and a found type lacking
		/// IArchivable is also reported as null.
		/// </summary>
		protected Type GetArchivableType( string sTypeName, AssemblyName oAssembly )
		{	Type oType = Type.GetType( sTypeName + ", " + oAssembly.FullName, false );
			if( oType != null && !IsArchivableType( oType ) ) oType = null;
			return oType;
		}
		
		protected Type ResolveType( string sTypeName )
		{
			// Resolution is ordered as follows by this method:
			//	1. Archive-specific mappings - mappings generated from the mapping dictionary.
			//	2. Type cache - types previously resolved and cached.
			//	3. Auto-resolved - the system makes an attempt to determine a type based on the qualified type name and by probing the entry and directly-referenced assemblies for a type that matches the name.
			//	4. Explicitly-resolved - if the automatic outlet fails, the TypeResolve event is raised allowing external methods to provide a resolution.
			Type tResult = m_dicTypeMap[ sTypeName ];
			if( tResult == null )
			{
				tResult = m_dicTypeCache[ sTypeName ];
				if( tResult == null )
				{
					// An unmanaged host or a test runner may have no entry assembly; probing is
					// then skipped and the name goes to TypeResolve.
					Assembly oRunningAssembly = Assembly.GetEntryAssembly();
					if( oRunningAssembly != null )
					{	tResult = GetArchivableType( sTypeName, oRunningAssembly.GetName() );
						if( tResult == null ) foreach( AssemblyName oReferencedAssembly in oRunningAssembly.GetReferencedAssemblies() )
						{	tResult = GetArchivableType( sTypeName, oReferencedAssembly );
							if( tResult != null ) break;
						}
					}
					if( tResult == null )
					{
						TypeResolveArgs oInfo = new TypeResolveArgs( sTypeName );
						OnTypeResolve( oInfo );
						tResult = oInfo.ArchivableType;
					}
					// Results from probing or from a handler are cached, so TypeResolve fires at
					// most once per successfully resolved name.
					if( tResult != null )
						m_dicTypeCache[ sTypeName ] = tResult;
				}
			}
			return tResult;
		}
		
		/// <summary>
		/// Matches by simple interface name, so any interface called IArchivable counts whatever
		/// its namespace; a null argument throws NullReferenceException.
		/// </summary>
		public static bool IsArchivableType( Type tType )
		{
			return tType.GetInterface( "IArchivable" ) != null;
		}
		
		/// <summary>
		/// Unlike ArchivableType, a binding is checked only for the interface and not for being a
		/// class; rebinding the same name overwrites the earlier entry.
		/// </summary>
		public void BindType( string sTypeName, Type tType )
		{
			if( !IsArchivableType( tType ) )
				throw new ArgumentException( "Type does not implement IArchivable", "tType" );
			m_dicTypeMap[ sTypeName ] = tType;
		}
		
		public void UnbindType( string sTypeName )
		{
			m_dicTypeMap.Remove( sTypeName );
		}
		
		#endregion
		
		#region Object handling
		
		/// <summary>
		/// When true, the Weak write helpers store a null marker in place of the referenced object.
		/// </summary>
		public bool Shallow
		{
			get { return m_bShallow; }
			set { m_bShallow = value; }
		}

		protected abstract EType ReadType();
		protected abstract void WriteType( EType eType );
		
		/// <summary>
		/// Reads the key list and then the value list written by WriteDictionary, then pairs them
		/// by index. The target is cleared only after both reads succeed, so a failing read leaves
		/// it unchanged. If the value list is shorter than the key list, indexing throws, and a
		/// repeated key makes Add throw.
		/// </summary>
		public virtual void ReadDictionary<T>( IDictionary<ulong, T> value )
			where T : class, IArchivable, new()
		{
			AssertIsStoring( false );
			List<ulong> lstKeys = new List<ulong>();
			Read( lstKeys );
			List<T> lstValues = new List<T>();
			ReadObject( lstValues );
			value.Clear();
			for( int i = 0; i < lstKeys.Count; i++ )
				 value.Add( lstKeys[ i ], lstValues[ i ] );
		}
		
		/// <summary>
		/// Example: with Shallow set, a child reference is written as null, so after loading that
		/// field is null rather than a copy of the child.
		/// </summary>
		public void WriteObjectWeak<T>( T value ) where T : class, IArchivable, new()
		{
			if( m_bShallow )
				WriteNull();
			else
				WriteObject( value );
		}
		
		public void WriteVirtualWeak<T>( T value ) where T : class
		{
			if( m_bShallow )
				WriteNull();
			else
				WriteVirtual( value );
		}
		
		/// <summary>
		/// Keys go first and values second, and ReadDictionary re-pairs them by position, so the
		/// keys and values collections must enumerate in matching order.
		/// </summary>
		public virtual void WriteDictionary<T>( IDictionary<ulong, T> value )
			where T : class, IArchivable, new()
		{
			AssertIsStoring( true );
			Write( value.Keys );
			WriteObject( value.Values );
		}
		
		#endregion
		
		#region Tree-specific operations

		protected abstract void ReadHeader();
		protected abstract void ReadFooter();
		
		/// <summary>
		/// The flag is set before AssertIsStoring because that assertion also demands an operation
		/// in progress, and cleared again when the assertion fails, so a call in the wrong direction
		/// leaves the archive usable; a second Start while one is active throws before any header
		/// is written.
		/// </summary>
		private void SerializeStart()
		{
			if( m_bInSerializationOperation )
				throw new InvalidOperationException();
			m_bInSerializationOperation = true;
			try { AssertIsStoring( true ); }
			catch { m_bInSerializationOperation = false; throw; }
			WriteHeader();
		}
		
		private void SerializeEnd()
		{
			WriteFooter();
			m_bInSerializationOperation = false;
		}
		
		private void DeserializeStart()
		{
			if( m_bInSerializationOperation )
				throw new InvalidOperationException();
			m_bInSerializationOperation = true;
			try { AssertIsStoring( false ); }
			catch { m_bInSerializationOperation = false; throw; }
			ReadHeader();
		}
		
		/// <summary>
		/// The flag is cleared before the event is raised, so handlers run outside the operation
		/// and cannot issue further Read calls on this archive.
		/// </summary>
		private void DeserializeEnd()
		{
			ReadFooter();
			m_bInSerializationOperation = false;

			OnDeserializationFinished( EventArgs.Empty );
		}
		
		/// <summary>
		/// Only the root is written between header and footer; the object's own members are
		/// expected to be stored through the Write calls during the operation.
		/// </summary>
		public virtual void Serialize<T>( T value ) where T : class, IArchivable, new()
		{
			SerializeStart();
			WriteObject( value );
			SerializeEnd();
		}
		
		/// <summary>
		/// Expects a stream produced by Serialize for a compatible T: header, one object, footer,
		/// read in that same order.
		/// </summary>
		public virtual T Deserialize<T>() where T : class, IArchivable, new()
		{
			DeserializeStart();
			T result;
			ReadObject( out result );
			DeserializeEnd();
			return result;
		}
		
		/// <summary>
		/// Unlike Serialize, the static type need not be constructible, since WriteVirtual only
		/// constrains T to a class.
		/// </summary>
		public virtual void SerializeVirtual( IArchivable value )
		{
			SerializeStart();
			WriteVirtual( value );
			SerializeEnd();
		}
		
		/// <summary>
		/// Pairs with SerializeVirtual; T must match the way the root was written, so mixing the
		/// two paths is not supported.
		/// </summary>
		public virtual T DeserializeVirtual<T>() where T : class, IArchivable
		{
			DeserializeStart();
			T result;
			ReadVirtual( out result );
			DeserializeEnd();
			return result;
		}
		#endregion
		
		#region IDisposable Members

		public virtual void Dispose()
		{}

		/// <summary>
		/// Created only when the archive stores; null in loading mode.
		/// </summary>
		internal ObjectStoringTable m_oStoringTable;
		
		/// <summary>
		/// Created only when the archive loads; null in storing mode.
		/// </summary>
		internal ObjectLoadingTable m_oLoadingTable;

		#endregion
		
		#region Operation List
		
		public abstract void Read( out string value );
		public abstract void Read( ICollection<string> value );
		public abstract void Read( out sbyte value );
		public abstract void Read( ICollection<sbyte> value );
		public abstract void Read( out short value );
		public abstract void Read( ICollection<short> value );
		public abstract void Read( out int value );
		public abstract void Read( ICollection<int> value );
		public abstract void Read( out long value );
		public abstract void Read( ICollection<long> value );
		public abstract void Read( out byte value );
		public abstract void Read( ICollection<byte> value );
		public abstract void Read( out ushort value );
		public abstract void Read( ICollection<ushort> value );
		public abstract void Read( out uint value );
		public abstract void Read( ICollection<uint> value );
		public abstract void Read( out ulong value );
		public abstract void Read( ICollection<ulong> value );
		public abstract void Read( out char value );
		public abstract void Read( ICollection<char> value );
		public abstract void Read( out bool value );
		public abstract void Read( ICollection<bool> value );
		public abstract void Read( out float value );
		public abstract void Read( ICollection<float> value );
		public abstract void Read( out double value );
		public abstract void Read( ICollection<double> value );
		/// <summary>
		/// Reads into an out parameter, so a single object is returned; the ICollection overloads
		/// below fill a caller-supplied collection instead.
		/// </summary>
		public abstract void ReadObject<T>( out T value )
			where T : class, IArchivable, new();
		public abstract void ReadObject<T>( ICollection<T> value )
			where T : class, IArchivable, new();
		public abstract void ReadValueType<T>( out T value )
			where T : struct, IArchivable;
		public abstract void ReadValueType<T>( ICollection<T> value )
			where T : struct, IArchivable;
		/// <summary>
		/// Reads a value stored by WriteSerializable; its static type is object, so callers cast
		/// the result.
		/// </summary>
		public abstract void ReadSerializable( out object value );
		public abstract void ReadVirtual<T>( out T value )
			where T : class;
		public abstract void ReadVirtual<T>( ICollection<T> value )
			where T : class;
		
		public abstract void Write( string value );
		public abstract void Write( ICollection<string> value );
		public abstract void Write( sbyte value );
		public abstract void Write( ICollection<sbyte> value );
		public abstract void Write( short value );
		public abstract void Write( ICollection<short> value );
		public abstract void Write( int value );
		public abstract void Write( ICollection<int> value );
		public abstract void Write( long value );
		public abstract void Write( ICollection<long> value );
		public abstract void Write( byte value );
		public abstract void Write( ICollection<byte> value );
		public abstract void Write( ushort value );
		public abstract void Write( ICollection<ushort> value );
		public abstract void Write( uint value );
		public abstract void Write( ICollection<uint> value );
		public abstract void Write( ulong value );
		public abstract void Write( ICollection<ulong> value );
		public abstract void Write( char value );
		public abstract void Write( ICollection<char> value );
		public abstract void Write( bool value );
		public abstract void Write( ICollection<bool> value );
		public abstract void Write( float value );
		public abstract void Write( ICollection<float> value );
		public abstract void Write( double value );
		public abstract void Write( ICollection<double> value );
		public abstract void WriteValueType<T>( T value )
			where T : struct, IArchivable;
		public abstract void WriteValueType<T>( ICollection<T> value )
			where T : struct, IArchivable;
		public abstract void WriteObject<T>( T value )
			where T : class, IArchivable, new();
		public abstract void WriteObject<T>( ICollection<T> value )
			where T : class, IArchivable, new();
		public abstract void WriteVirtual<T>( T value )
			where T : class;
		public abstract void WriteVirtual<T>( ICollection<T> value )
			where T : class;
		public abstract void WriteSerializable( object value );
		
		protected abstract void WriteHeader();
		protected abstract void WriteFooter();
		
		/// <summary>
		/// Used by the Weak helpers when Shallow is set; a reader later sees a null marker in that
		/// position.
		/// </summary>
		public abstract void WriteNull();
		#endregion
	}
}
