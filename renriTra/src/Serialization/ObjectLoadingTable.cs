/*
 * Maps Int64 IDs read from an archive to the instances already rebuilt for them, so later
 * references reuse that instance; GetObject returns null for an unknown ID, and EnterObject
 * rejects a null value or an ID that is already present.
 */
using System;
using System.Collections.Generic;


namespace renriTra.Serialization
{
	/// <summary>
	/// Holds a registry of all loaded objects. I.e. unwrapped objects
	/// </summary>
	internal class ObjectLoadingTable
	{
		private Dictionary<Int64, Object> m_dicTable;

		public ObjectLoadingTable()
		{
			m_dicTable = new Dictionary<Int64, Object>();
		}

		public Object GetObject(Int64 lObjectID)
		{
			if (m_dicTable.ContainsKey(lObjectID))
				return m_dicTable[lObjectID];
			else
				return null;
		}

		public void EnterObject(Int64 lObjectID, Object value)
		{
			if (value == null)
				throw new ArgumentNullException("value");

			if (m_dicTable.ContainsKey(lObjectID))
				throw new ArgumentException("Object ID already present in ObjectLoadingTable", "lObjectID");

			m_dicTable.Add(lObjectID, value);
		}
	}
}
