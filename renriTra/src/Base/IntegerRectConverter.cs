/*
 * Parses and formats IntegerRect as 'X;Y;Width;Height' text in the invariant culture supplied by
 * GenericStringConverter; (1,2,30,40) becomes '1;2;30;40'.
 */
using System;
using System.Globalization;

namespace renriTra.Base
{
	class IntegerRectConverter : GenericStringConverter<IntegerRect>
	{
		protected override IntegerRect ConvertFromStringOverride(string str, CultureInfo culture)
		{
			string[] parseResult = str.Split(';');

			// Four parts are required. A wrong count throws ArgumentException, and a non-integer
			// part makes int.Parse throw.
			if (parseResult.Length == 4)
			{
				return new IntegerRect(
					int.Parse(parseResult[0], culture),
					int.Parse(parseResult[1], culture),
					int.Parse(parseResult[2], culture),
					int.Parse(parseResult[3], culture));
			}
			else
			{
				throw new ArgumentException();
			}
		}

		#region Overrides

		protected override string ConvertToStringOverride(IntegerRect value, CultureInfo culture)
		{
			return string.Format("{0};{1};{2};{3}",
				value.X.ToString(culture),
				value.Y.ToString(culture),
				value.Width.ToString(culture),
				value.Height.ToString(culture));
		}

		#endregion
	}
}
