/*
 * Turns a GlowMinMax bound into display text for a multi-binding. Convert takes the value, an
 * optional printf-style format, an optional increment and an optional formula, and passes the
 * value through the library's provider-to-consumer conversion. It then either uses the value's
 * ToString or, for integer and real values, formats it with the C runtime _snwprintf. The native
 * call is made only when IsSingleConversionFormat finds at most one conversion matching the value
 * type; any other format falls back to ToString.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Data;
using EmberLib.Glow;
using EmberLib.Glow.PowerPack.ValueConversion;

namespace EmberPlusView.XamlHelpers
{
	internal class GlowMinMaxToStringConverter : IMultiValueConverter
	{
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			// Fewer than four bound values, or a first value that is not a GlowMinMax, leaves the
			// target unchanged.
			if (values == null || values.Length < 4)
				return Binding.DoNothing;

			var val = values[0] as GlowMinMax;
			if (val == null)
				return Binding.DoNothing;

			var format = values[1] as string;
			var incrementOrNull = values[2] as int?;
			var formula = values[3] as string;

			val = ProviderToConsumer.Convert(val, formula, incrementOrNull, Utilities.LogToConsole);

			if (String.IsNullOrEmpty(format))
				return GetGenericString(val);
			return GetFormattedString(val, format);
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}

		private const int FormattedLengthReserve = 256;
		private const string IntegerConversions = "diouxX";
		private const string RealConversions = "eEfgGaA";

		private string GetFormattedString(GlowMinMax glowValue, string format)
		{
			// The buffer holds the format length plus 256 characters, and its capacity is the
			// count handed to _snwprintf.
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
			}

			return builder.ToString();
		}

		private static bool IsSingleConversionFormat(string format, string conversions)
		{
			const string digits = "0123456789";
			var count = 0;

			// Walks each % specifier through flags, width, precision and length modifiers such as
			// I64, then requires the final character to be in conversions. With real conversions,
			// "%.2f dB" has one specifier and returns true, while "%d" fails on d. "%%" is a
			// literal and is not counted, and a format with no specifier returns true.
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

		private string GetGenericString(GlowMinMax glowValue)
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
