/*
 * A mutable pair of double coordinates for a position. It moves by Offset or by adding and
 * subtracting DoubleVector values, and subtracting one point from another gives a DoubleVector.
 * Text form comes from DoublePointConverter, found through the TypeConverter attribute, so
 * ToString yields invariant 'X;Y', for example '1.5;2'.
 */
using System;
using System.ComponentModel;

namespace renriTra.Base
{
    [TypeConverter(typeof(DoublePointConverter))]
	public struct DoublePoint
	{
		/// <summary>
		/// Both coordinates are 0. Because this is a static readonly struct field, calling Offset
		/// on it directly works on a copy and leaves it unchanged.
		/// </summary>
		public static readonly DoublePoint Zero = new DoublePoint();

		public DoublePoint(double x, double y)
			: this()
		{
			X = x;
			Y = y;
		}

		public double X { get; set; }
		public double Y { get; set; }

		public void Offset(double offsetX, double offsetY)
		{
			X += offsetX;
			Y += offsetY;
		}

		#region Operator

		public static bool operator ==(DoublePoint point1, DoublePoint point2)
		{
			return point1.Equals(point2);
		}

		public static bool operator !=(DoublePoint point1, DoublePoint point2)
		{
			return !(point1.Equals(point2));
		}

		public static DoublePoint operator +(DoublePoint point, DoubleVector vector)
		{
			return new DoublePoint(point.X + vector.X, point.Y + vector.Y);
		}

		public static DoublePoint operator -(DoublePoint point, DoubleVector vector)
		{
			return new DoublePoint(point.X - vector.X, point.Y - vector.Y);
		}

		/// <summary>
		/// Gives the vector from point2 to point1: (5,7) - (2,3) gives (3,4).
		/// </summary>
		public static DoubleVector operator -(DoublePoint point1, DoublePoint point2)
		{
			return new DoubleVector(point1.X - point2.X, point1.Y - point2.Y);
		}

		public static explicit operator DoubleVector(DoublePoint point)
		{
			return new DoubleVector(point.X, point.Y);
		}

		public static explicit operator DoubleSize(DoublePoint point)
		{
			return new DoubleSize(point.X, point.Y);
		}

		#endregion

		#region Overrides

		public override string ToString()
		{
			return TypeDescriptor.GetConverter(this).ConvertToInvariantString(this);
		}

		public override bool Equals(Object obj)
		{
			if (obj == null || GetType() != obj.GetType())
				return false;

			DoublePoint otherPoint = (DoublePoint)obj;

			// The comparison is exact, so values that differ only by rounding error are unequal,
			// and a NaN coordinate makes a point unequal to itself.
			return ((otherPoint.X == X) && (otherPoint.Y == Y));
		}

		public override int GetHashCode()
		{
			// Each coordinate is scaled by 100 and truncated, so coordinates closer than about
			// 0.01 usually share a hash; X 1.234 contributes 123.
			return (int)(X * 100) ^ (int)(Y * 100);
		}
        
		#endregion
	}
}
