/*
 * Gives each distinct object being stored an Int64 ID and reports whether it is being seen for the
 * first time, so the archive writes that object's data only once.
 */
using System;
using System.Collections.Generic;


using System.Reflection;

namespace renriTra.Serialization
{
	/// <summary>
	/// Holds a registry of all stored objects. I.e. all references.
	/// </summary>
	internal class ObjectStoringTable
	{
		/// <summary>
		/// 	Comparison class to not use standard 'Equals()' of objects when comparing
		/// 	keys in dictionary
		/// </summary>
		private class InstanceComparer : IEqualityComparer<Object>
		{
			private static int GetInternalHashCode(Object obj)
			{
				return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj);
			}

			#region IEqualityComparer<Object> Members

			/// <summary>
			/// Strings and boxed value types compare by Equals, so two equal strings share one ID;
			/// every other object compares by reference, so distinct instances get separate IDs
			/// even when their own Equals says they match.
			/// </summary>
			bool IEqualityComparer<Object>.Equals(Object x, Object y)
			{
				if (x is String || x is ValueType)
					return x.Equals(y);
				else
					return Object.ReferenceEquals(x, y);
			}

			int IEqualityComparer<Object>.GetHashCode(Object obj)
			{
				if (obj is String || obj is ValueType)
					return obj.GetHashCode();
				else
					return GetInternalHashCode(obj);
			}

			#endregion
		}

		private Dictionary<Object, Int64> m_dicTable;

		private static readonly InstanceComparer s_oComparer = new InstanceComparer();

		private Int64 m_lCurrentID;

		public ObjectStoringTable()
		{
			m_dicTable = new Dictionary<Object, Int64>(s_oComparer);
			m_lCurrentID = (Int64)1;
		}

		public Int64 EnterObject(Object value, out Boolean bFirstTime)
		{
			if (value == null)
				throw new ArgumentNullException("value");

			if (m_dicTable.ContainsKey(value))
			{
				bFirstTime = false;
				return m_dicTable[value];
			}
			else
			{
				bFirstTime = true;
				m_dicTable.Add(value, m_lCurrentID);
				// The post-increment returns the current ID and then advances it: the first new
				// object gets 1 and the next gets 2, while a repeated object gets back its earlier
				// ID.
				return m_lCurrentID++;
			}
		}
	}
}
