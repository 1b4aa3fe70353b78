/*
 * Parses and formats DoubleSize as 'Width;Height' text in the invariant culture passed by the base
 * class.
 */
using System;
using System.Globalization;

namespace renriTra.Base
{
	class DoubleSizeConverter: GenericStringConverter<DoubleSize>
	{
		protected override DoubleSize ConvertFromStringOverride(string str, CultureInfo culture)
		{
			string[] parseResult = str.Split(';');

			// Exactly two ';'-separated parts are accepted; anything else throws
			// ArgumentException.
			if (parseResult.Length == 2)
			{
				return new DoubleSize(
					double.Parse(parseResult[0], culture),
					double.Parse(parseResult[1], culture));
			}
			else
			{
				throw new ArgumentException();
			}
		}

		#region Overrides

		protected override string ConvertToStringOverride(DoubleSize value, CultureInfo culture)
		{
			return string.Format("{0};{1}",
				value.Width.ToString(culture),
				value.Height.ToString(culture));
		}

		#endregion
	}
}
