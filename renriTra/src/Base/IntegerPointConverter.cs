/*
 * Parses and formats IntegerPoint as 'X;Y' text in the invariant culture supplied by the base
 * class.
 */
using System;
using System.Globalization;

namespace renriTra.Base
{
	class IntegerPointConverter : GenericStringConverter<IntegerPoint>
	{
		protected override IntegerPoint ConvertFromStringOverride(string str, CultureInfo culture)
		{
			string[] parseResult = str.Split(';');

			// Two parts are required. A fractional part such as '1.5' makes int.Parse throw rather
			// than round.
			if (parseResult.Length == 2)
			{
				return new IntegerPoint(
					int.Parse(parseResult[0], culture),
					int.Parse(parseResult[1], culture));
			}
			else
			{
				throw new ArgumentException();
			}
		}

		#region Overrides

		protected override string ConvertToStringOverride(IntegerPoint value, CultureInfo culture)
		{
			return string.Format("{0};{1}",
				value.X.ToString(culture),
				value.Y.ToString(culture));
		}

		#endregion
	}
}
