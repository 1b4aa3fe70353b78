/*
 * Parses and formats IntegerSize as 'Width;Height' text in the invariant culture supplied by the
 * base class.
 */
using System;
using System.Globalization;

namespace renriTra.Base
{
	class IntegerSizeConverter: GenericStringConverter<IntegerSize>
	{
		protected override IntegerSize ConvertFromStringOverride(string str, CultureInfo culture)
		{
			string[] parseResult = str.Split(';');

			// Exactly two parts are accepted; any other count throws ArgumentException, and a
			// non-integer part makes int.Parse throw.
			if (parseResult.Length == 2)
			{
				return new IntegerSize(
					int.Parse(parseResult[0], culture),
					int.Parse(parseResult[1], culture));
			}
			else
			{
				throw new ArgumentException();
			}
		}

		#region Overrides

		protected override string ConvertToStringOverride(IntegerSize value, CultureInfo culture)
		{
			return string.Format("{0};{1}",
				value.Width.ToString(culture),
				value.Height.ToString(culture));
		}

		#endregion
	}
}
