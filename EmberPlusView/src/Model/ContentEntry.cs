/*
 * Holds one tagged, named field whose content is either a single string value or a list of
 * strings. The two Update overloads switch between these forms, and HasItems tells which one
 * applies. Neither overload clears the other form, so going from items back to a value leaves the
 * old Items in place.
 */
using renriTra.Advanced;
using System.Collections.Generic;
using EmberPlusView.Aop;
using BerLib;

namespace EmberPlusView.Model
{
	[NotifyPropertyChanged]
	class ContentEntry : NotifyPropertyChanged
	{
		public ContentEntry(BerTag tag, string fieldName, string typeName, string value)
		{
			Tag = tag;
			FieldName = fieldName;
			Update(typeName, value);
		}

		public ContentEntry(BerTag tag, string fieldName, string typeName, IEnumerable<string> items)
		{
			Tag = tag;
			FieldName = fieldName;
			Update(typeName, items);
		}

		public BerTag Tag
		{
			get;
			private set;
		}

		public string FieldName
		{
			get;
			private set;
		}

		public string TypeName
		{
			get;
			private set;
		}

		public string Value
		{
			get;
			private set;
		}

		public IEnumerable<string> Items
		{
			get;
			private set;
		}

		public bool HasItems
		{
			get;
			private set;
		}

		public void Update(string type, string value)
		{
			TypeName = type;
			Value = value;
			HasItems = false;
		}

		public void Update(string type, IEnumerable<string> items)
		{
			TypeName = type;
			Items = items;
			HasItems = true;
		}
	}
}
