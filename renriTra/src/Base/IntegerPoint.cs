/*
 * A mutable integer position that moves by Offset or by IntegerVector arithmetic. It widens
 * implicitly to DoublePoint and comes back from a DoublePoint through Ceiling, Truncate or Round.
 * Text form is 'X;Y' through IntegerPointConverter.
 */
using System;
using System.ComponentModel;

namespace renriTra.Base
{
    [TypeConverter(typeof(IntegerPointConverter))]
	public struct IntegerPoint
	{
		public static readonly IntegerPoint Zero = new IntegerPoint();

		public IntegerPoint(int x, int y)
			: this()
		{
			X = x;
			Y = y;
		}

		public int X { get; set; }
		public int Y { get; set; }

		public void Offset(int offsetX, int offsetY)
		{
			X += offsetX;
			Y += offsetY;
		}

		#region Operator

		public static bool operator ==(IntegerPoint point1, IntegerPoint point2)
		{
			return point1.Equals(point2);
		}

		public static bool operator !=(IntegerPoint point1, IntegerPoint point2)
		{
			return !(point1.Equals(point2));
		}

		public static IntegerPoint operator +(IntegerPoint point, IntegerVector vector)
		{
			return new IntegerPoint(point.X + vector.X, point.Y + vector.Y);
		}

		public static IntegerPoint operator -(IntegerPoint point, IntegerVector vector)
		{
			return new IntegerPoint(point.X - vector.X, point.Y - vector.Y);
		}

		public static IntegerVector operator -(IntegerPoint point1, IntegerPoint point2)
		{
			return new IntegerVector(point1.X - point2.X, point1.Y - point2.Y);
		}

		public static explicit operator IntegerVector(IntegerPoint point)
		{
			return new IntegerVector(point.X, point.Y);
		}

		public static explicit operator IntegerSize(IntegerPoint point)
		{
			return new IntegerSize(point.X, point.Y);
		}

		/// <summary>
		/// Implicit because every int is exactly representable as a double.
		/// </summary>
		public static implicit operator DoublePoint(IntegerPoint point)
		{
			return new DoublePoint(point.X, point.Y);
		}

		/// <summary>
		/// Rounds each coordinate up: (1.2,-1.8) gives (2,-1).
		/// </summary>
		public static IntegerPoint Ceiling(DoublePoint point)
		{
			return new IntegerPoint(
				(int)Math.Ceiling(point.X),
				(int)Math.Ceiling(point.Y));
		}

		/// <summary>
		/// The cast drops the fraction toward zero: (1.8,-1.8) gives (1,-1).
		/// </summary>
		public static IntegerPoint Truncate(DoublePoint point)
		{
			return new IntegerPoint((int)point.X, (int)point.Y);
		}

		/// <summary>
		/// Math.Round in its default mode sends halves to the even neighbour: (2.5,3.5) gives
		/// (2,4).
		/// </summary>
		public static IntegerPoint Round(DoublePoint point)
		{
			return new IntegerPoint(
				(int)Math.Round(point.X),
				(int)Math.Round(point.Y));
		}

		#endregion

		#region Overrides

		public override string ToString()
		{
			return TypeDescriptor.GetConverter(this).ConvertToInvariantString(this);
		}

		public override bool Equals(object obj)
		{
			if (obj == null || GetType() != obj.GetType())
				return false;

			IntegerPoint otherPoint = (IntegerPoint)obj;

			return (
				(otherPoint.X == X) &&
				(otherPoint.Y == Y)
				);
		}

		public override int GetHashCode()
		{
			// Plain XOR, so swapped coordinates collide: (3,5) and (5,3) both hash to 6, and any
			// point with X equal to Y hashes to 0.
			return X ^ Y;
		}

		#endregion
	}
}
