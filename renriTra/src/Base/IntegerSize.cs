/*
 * A mutable integer width and height pair with Enlarge, addition, subtraction and scaling. It
 * converts explicitly to IntegerVector or IntegerPoint and widens implicitly to DoubleSize.
 * Ceiling, Truncate and Round bring a DoubleSize back to integers. Text form is 'Width;Height'
 * through IntegerSizeConverter.
 */
using System;
using System.ComponentModel;

namespace renriTra.Base
{
    [TypeConverter(typeof(IntegerSizeConverter))]
	public struct IntegerSize
	{
		public static readonly IntegerSize Zero = new IntegerSize();

		public IntegerSize(int width, int height)
			: this()
		{
			Width = width;
			Height = height;
		}

		public int Width { get; set; }
		public int Height { get; set; }

		/// <summary>
		/// No lower bound is enforced: (2,2) enlarged by (-5,0) is (-3,2).
		/// </summary>
		public void Enlarge(int deltaX, int deltaY)
		{
			Width += deltaX;
			Height += deltaY;
		}

		public static IntegerSize Enlarge(IntegerSize size, int deltaX, int deltaY)
		{
			size.Enlarge(deltaX, deltaY);
			return size;
		}

		#region Operator

		public static bool operator ==(IntegerSize size1, IntegerSize size2)
		{
			return size1.Equals(size2);
		}

		public static bool operator !=(IntegerSize size1, IntegerSize size2)
		{
			return !size1.Equals(size2);
		}

		public static IntegerSize operator +(IntegerSize size1, IntegerSize size2)
		{
			return new IntegerSize(size1.Width + size2.Width, size1.Height + size2.Height);
		}

		public static IntegerSize operator -(IntegerSize size1, IntegerSize size2)
		{
			return new IntegerSize(size1.Width - size2.Width, size1.Height - size2.Height);
		}

		/// <summary>
		/// Only an int scalar is accepted. To scale by a fraction, widen to DoubleSize and come
		/// back through Round, Ceiling or Truncate.
		/// </summary>
		public static IntegerSize operator *(IntegerSize size, int scalar)
		{
			return new IntegerSize(size.Width * scalar, size.Height * scalar);
		}

		public static explicit operator IntegerVector(IntegerSize size)
		{
			return new IntegerVector(size.Width, size.Height);
		}

		public static explicit operator IntegerPoint(IntegerSize size)
		{
			return new IntegerPoint(size.Width, size.Height);
		}

		public static implicit operator DoubleSize(IntegerSize size)
		{
			return new DoubleSize(size.Width, size.Height);
		}

		/// <summary>
		/// Rounds each dimension up, so the integer size always covers a positive fractional one:
		/// (2.1,3) gives (3,3).
		/// </summary>
		public static IntegerSize Ceiling(DoubleSize size)
		{
			return new IntegerSize(
				(int)Math.Ceiling(size.Width),
				(int)Math.Ceiling(size.Height));
		}

		public static IntegerSize Truncate(DoubleSize size)
		{
			return new IntegerSize(
				(int)size.Width, (int)size.Height);
		}

		/// <summary>
		/// Halves go to the even neighbour under Math.Round's default: (2.5,3.5) gives (2,4).
		/// </summary>
		public static IntegerSize Round(DoubleSize size)
		{
			return new IntegerSize(
				(int)Math.Round(size.Width),
				(int)Math.Round(size.Height));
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

			IntegerSize other = (IntegerSize)obj;

			return other.Width == Width && other.Height == Height;
		}

		public override int GetHashCode()
		{
			// Plain XOR, so (2,3) and (3,2) collide and square sizes hash to 0.
			return Width ^ Height;
		}

		#endregion
	}
}
