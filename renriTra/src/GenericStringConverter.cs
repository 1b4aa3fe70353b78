/*
 * A TypeConverter base that allows conversion only to and from string and leaves the text format
 * to the subclass's two abstract methods. The geometry types reach it through their TypeConverter
 * attributes, so their ToString runs ConvertTo.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace renriTra
{
	abstract class GenericStringConverter<T>: TypeConverter
	{
		#region Overrides

		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			return (sourceType == typeof(string));
		}

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			return (destinationType == typeof(string));
		}

		/// <summary>
		/// The culture argument is ignored and the invariant culture is always passed on, so text
		/// written under one locale parses under another. A non-string value throws
		/// ArgumentException.
		/// </summary>
		public override object ConvertFrom(ITypeDescriptorContext context,
			CultureInfo culture, object value)
		{
			string str = value as string;
			if (str == null)
				throw new ArgumentException("Wrong type for parameter value");

			return ConvertFromStringOverride(str, CultureInfo.InvariantCulture);
		}

		public override object ConvertTo(ITypeDescriptorContext context,
			CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType != typeof(string))
				throw new NotSupportedException();
			// A null value or a boxed value of another type fails this test and throws
			// ArgumentException.
			if (!(value is T))
				throw new ArgumentException("Wrong type for parameter value");

			return ConvertToStringOverride((T)value, CultureInfo.InvariantCulture);
		}

		#endregion

		protected abstract T ConvertFromStringOverride(string str, CultureInfo culture);
		protected abstract string ConvertToStringOverride(T value, CultureInfo culture);
	}
}
