/*
 * Turns a GlowValue into display text for a multi-binding with seven inputs: value, format,
 * enumeration, minimum, minimum increment, maximum and formula. The value first goes through the
 * library's provider-to-consumer conversion. An enumeration then takes precedence, and an empty
 * format gives ToString. Otherwise GetFormattedString applies the format with the C runtime
 * _snwprintf to integer, real, string and boolean values when IsSingleConversionFormat accepts it,
 * and falls back to ToString otherwise.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Data;
using EmberLib.Glow;
using EmberLib.Glow.PowerPack.ValueConversion;

namespace EmberPlusView.XamlHelpers
{
	internal class GlowValueToStringConverter : IMultiValueConverter
	{
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			if (values == null || values.Length < 7)
				return Binding.DoNothing;

			var val = values[0] as GlowValue;
			if (val == null)
				return Binding.DoNothing;

			var format = values[1] as string;
			var enumeration = values[2] as IEnumerable<KeyValuePair<string, int>>;
			var min = values[3] as int?;
			var minIncrement = values[4] as int?;
			var max = values[5] as int?;
			var formula = values[6] as string;

			val = ProviderToConsumer.Convert(val, minIncrement, max, formula, min, Utilities.LogToConsole);

			if (enumeration != null)
				return GetEnumerationString(val, enumeration);
			if (String.IsNullOrEmpty(format))
				return GetGenericString(val);
			return GetFormattedString(val, format);
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}

		private string GetEnumerationString(GlowValue glowValue, IEnumerable<KeyValuePair<string, int>> enumeration)
		{
			if (glowValue.Type == GlowValueType.Integer)
			{
				var value = glowValue.Integer;
				// Casting to a nullable pair lets FirstOrDefault return null on no match, instead
				// of a default pair whose Value is 0. With Off=0 and On=1, integer 1 gives On,
				// while 5 and any non-integer value fall back to ToString.
				var pairOrNull = from pair in enumeration where pair.Value == value select (KeyValuePair<string, int>?) pair;

				var result = pairOrNull.FirstOrDefault();
				if (result.HasValue)
					return result.Value.Key;
			}

			return glowValue.ToString();
		}

		private const int FormattedLengthReserve = 256;
		private const string IntegerConversions = "diouxX";
		private const string RealConversions = "eEfgGaA";
		private const string StringConversions = "s";

		private string GetFormattedString(GlowValue glowValue, string format)
		{
			var builder = new StringBuilder(format.Length + FormattedLengthReserve);

			switch (glowValue.Type)
			{
				case GlowValueType.Integer:
					if (IsSingleConversionFormat(format, IntegerConversions))
						_snwprintf(builder, new IntPtr(builder.Capacity), format, glowValue.Integer);
					else
						builder.Append(glowValue.ToString());
					break;
				case GlowValueType.Real:
					if (IsSingleConversionFormat(format, RealConversions))
						_snwprintf(builder, new IntPtr(builder.Capacity), format, glowValue.Real);
					else
						builder.Append(glowValue.ToString());
					break;
				case GlowValueType.String:
					if (IsSingleConversionFormat(format, StringConversions))
					{
						// Grows the buffer by the string's length, counting a null string as
						// empty, so the %s output still leaves the 256-character reserve for the
						// rest of the format.
						builder.EnsureCapacity(builder.Capacity + (glowValue.String ?? String.Empty).Length);
						_snwprintf(builder, new IntPtr(builder.Capacity), format, glowValue.String);
					}
					else
					{
						builder.Append(glowValue.ToString());
					}
					break;
				case GlowValueType.Boolean:
					// Booleans use integer conversions and are passed as 1 or 0, so "%d" shows 1
					// for true.
					if (IsSingleConversionFormat(format, IntegerConversions))
						_snwprintf(builder, new IntPtr(builder.Capacity), format, glowValue.Boolean ? 1L : 0L);
					else
						builder.Append(glowValue.ToString());
					break;
				// Arrays are never formatted natively and always use ToString.
				case GlowValueType.Array:
					builder.Append(glowValue.ToString());
					break;
			}

			return builder.ToString();
		}

		private static bool IsSingleConversionFormat(string format, string conversions)
		{
			const string digits = "0123456789";
			var count = 0;

			// Scans every % specifier, skipping flags, width, precision and length modifiers such
			// as I64. It fails if the conversion character is missing or not in conversions. With
			// string conversions, "Name: %s" has one specifier and passes, "%s %s" counts two and
			// fails, "%5d" fails on d, and "%%" is skipped as a literal.
			for (var i = 0; i < format.Length; i++)
			{
				if (format[i] != '%')
					continue;

				i++;
				if (i < format.Length && format[i] == '%')
					continue;

				while (i < format.Length && "-+ #0".IndexOf(format[i]) >= 0)
					i++;
				while (i < format.Length && digits.IndexOf(format[i]) >= 0)
					i++;
				if (i < format.Length && format[i] == '.')
				{
					i++;
					while (i < format.Length && digits.IndexOf(format[i]) >= 0)
						i++;
				}
				while (i < format.Length && ("hlLI".IndexOf(format[i]) >= 0 || digits.IndexOf(format[i]) >= 0))
					i++;

				if (i >= format.Length || conversions.IndexOf(format[i]) < 0)
					return false;

				count++;
			}

			return count <= 1;
		}

		private string GetGenericString(GlowValue glowValue)
		{
			return glowValue.ToString();
		}

		[DllImport("msvcrt.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern int _snwprintf(StringBuilder buffer, IntPtr count, string format, long value);

		[DllImport("msvcrt.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern int _snwprintf(StringBuilder buffer, IntPtr count, string format, double value);

		[DllImport("msvcrt.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		private static extern int _snwprintf(StringBuilder buffer, IntPtr count, string format, [MarshalAs(UnmanagedType.LPWStr)] string value);
	}
}
