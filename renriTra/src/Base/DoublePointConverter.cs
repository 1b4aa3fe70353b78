/*
 * Parses and formats DoublePoint as 'X;Y' text. The base class always passes the invariant
 * culture, whose decimal separator '.' never collides with the ';' delimiter.
 */
using System;
using System.Globalization;

namespace renriTra.Base
{
	class DoublePointConverter : GenericStringConverter<DoublePoint>
	{
		protected override DoublePoint ConvertFromStringOverride(string str, CultureInfo culture)
		{
			string[] parseResult = str.Split(';');

			// Exactly two parts are required, so '1;2;3' or an empty string throws here.
			if (parseResult.Length == 2)
			{
				return new DoublePoint(
					double.Parse(parseResult[0], culture),
					double.Parse(parseResult[1], culture));
			}
			else
			{
				throw new ArgumentException();
			}
		}

		#region Overrides

		protected override string ConvertToStringOverride(DoublePoint value, CultureInfo culture)
		{
			return string.Format("{0};{1}",
				value.X.ToString(culture),
				value.Y.ToString(culture));
		}

		#endregion
	}
}
