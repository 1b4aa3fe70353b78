/*
 * Parses and formats DoubleRect as 'X;Y;Width;Height' using the invariant culture supplied by
 * GenericStringConverter, so (1.5,2,3,4) becomes '1.5;2;3;4'.
 */
using System;
using System.Globalization;

namespace renriTra.Base
{
	class DoubleRectConverter : GenericStringConverter<DoubleRect>
	{
		protected override DoubleRect ConvertFromStringOverride(string str, CultureInfo culture)
		{
			string[] parseResult = str.Split(';');

			// Any count other than four, such as '1;2;3', throws ArgumentException; a badly formed
			// number throws from double.Parse instead.
			if (parseResult.Length == 4)
			{
				return new DoubleRect(
					double.Parse(parseResult[0], culture),
					double.Parse(parseResult[1], culture),
					double.Parse(parseResult[2], culture),
					double.Parse(parseResult[3], culture));
			}
			else
			{
				throw new ArgumentException();
			}
		}

		#region Overrides

		protected override string ConvertToStringOverride(DoubleRect value, CultureInfo culture)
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
