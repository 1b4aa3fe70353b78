/*
 * Parses and formats DoubleVector as 'X;Y' text in the invariant culture supplied by the base
 * class; (-1.5,2) becomes '-1.5;2'.
 */
using System;
using System.Globalization;

namespace renriTra.Base
{
	class DoubleVectorConverter: GenericStringConverter<DoubleVector>
	{
		protected override DoubleVector ConvertFromStringOverride(string str, CultureInfo culture)
		{
			string[] parseResult = str.Split(';');

			// Exactly two parts are accepted; any other count throws ArgumentException.
			if (parseResult.Length == 2)
			{
				return new DoubleVector(
					double.Parse(parseResult[0], culture),
					double.Parse(parseResult[1], culture));
			}
			else
			{
				throw new ArgumentException();
			}
		}

		#region Overrides

		protected override string ConvertToStringOverride(DoubleVector value, CultureInfo culture)
		{
			return string.Format("{0};{1}",
				value.X.ToString(culture),
				value.Y.ToString(culture));
		}

		#endregion
	}
}
