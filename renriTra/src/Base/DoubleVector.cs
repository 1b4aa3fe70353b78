/*
 * A mutable two-component displacement of doubles. It offers length measures, negation, sum,
 * difference and scalar products, plus the 2D cross product and the signed angle between two
 * vectors. Points combine with it through DoublePoint's operators, and the explicit conversion to
 * DoubleSize drops the signs. Text form is 'X;Y' through DoubleVectorConverter.
 */
using System;
using System.ComponentModel;

namespace renriTra.Base
{
    [TypeConverter(typeof(DoubleVectorConverter))]
	public struct DoubleVector
	{
		public static readonly DoubleVector Zero = new DoubleVector();

		public DoubleVector(double x, double y)
			:this()
        {
            X = x;
            Y = y;
		}

        public double X { get; set; }
        public double Y { get; set; }

		/// <summary>
		/// Euclidean length: (3,4) gives 5. LengthSquared gives 25 and avoids the square root when
		/// only comparing lengths.
		/// </summary>
		public double Length { get { return Math.Sqrt(X * X + Y * Y); } }
		public double LengthSquared { get { return X * X + Y * Y; } }
		public double LengthApproximate { get { return Math.Abs(X) + Math.Abs(Y); } }

		public void Negate()
		{
			X = -X;
			Y = -Y;
		}

		/// <summary>
		/// The z component of the 3D cross product. It is positive when vector2 turns
		/// counterclockwise from vector1 with y pointing up, and 0 for parallel vectors: (1,0) and
		/// (0,1) give 1.
		/// </summary>
		public static double CrossProduct(DoubleVector vector1, DoubleVector vector2)
		{
			return (vector1.X * vector2.Y) - (vector1.Y * vector2.X);
		}

		/// <summary>
		/// Takes Atan2 of the cross and dot products and converts it to degrees, giving a signed
		/// angle in (-180,180]. From (1,0) to (0,1) is 90, the reverse order gives -90, and a zero
		/// vector gives 0.
		/// </summary>
		public static double AngleBetween(DoubleVector vector1, DoubleVector vector2)
		{
			var numer = vector1.X * vector2.Y - vector2.X * vector1.Y;
			var denom = vector1.X * vector2.X + vector1.Y * vector2.Y;
			return Math.Atan2(numer, denom) * (180.0 / Math.PI);
		}

		#region Operator

		public static bool operator ==(DoubleVector vector1, DoubleVector vector2)
		{
			return vector1.Equals(vector2);
		}

		public static bool operator !=(DoubleVector vector1, DoubleVector vector2)
		{
			return (!(vector1.Equals(vector2)));
		}

		public static DoubleVector operator +(DoubleVector vector1, DoubleVector vector2)
		{
			return new DoubleVector(vector1.X + vector2.X, vector1.Y + vector2.Y);
		}

		public static DoubleVector operator -(DoubleVector vector1, DoubleVector vector2)
		{
			return new DoubleVector(vector1.X - vector2.X, vector1.Y - vector2.Y);
		}

		public static DoubleVector operator *(DoubleVector vector, double scalar)
		{
			return new DoubleVector(vector.X * scalar, vector.Y * scalar);
		}

		public static DoubleVector operator *(double scalar, DoubleVector vector)
		{
			return new DoubleVector(vector.X * scalar, vector.Y * scalar);
		}

		public static explicit operator DoubleSize(DoubleVector vector)
		{
			// Absolute values make a size from a vector pointing any way: (-3,4) becomes (3,4), so
			// converting back does not restore the sign.
			return new DoubleSize(Math.Abs(vector.X), Math.Abs(vector.Y));
		}

		public static explicit operator DoublePoint(DoubleVector vector)   // DoubleVector到DoublePoint的转换虽然在数值上是相等的。
		{																// 但DoubleVector代表一段有方向的长度，而DoublePoint代表一个坐标点，不是同一个东西。
			return new DoublePoint(vector.X, vector.Y);					// 所以结果为显示形式转换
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

			DoubleVector other = (DoubleVector)obj;

			return other.X == X && other.Y == Y;
		}

		public override int GetHashCode()
		{
			// Uses the same XOR of values scaled by 100 and truncated as DoublePoint, so equal
			// vectors always hash alike.
			return (int)(X * 100) ^ (int)(Y * 100);
		}

		#endregion
	}
}
