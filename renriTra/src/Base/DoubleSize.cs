/*
 * A mutable width and height pair of doubles. It can be grown with Enlarge, added, subtracted and
 * scaled, and converted explicitly to a vector or point holding the same numbers. Text form is
 * 'Width;Height' through DoubleSizeConverter.
 */
using System;
using System.ComponentModel;

namespace renriTra.Base
{
    [TypeConverter(typeof(DoubleSizeConverter))]
	public struct DoubleSize
	{
		public static readonly DoubleSize Zero = new DoubleSize();

		public DoubleSize(double width, double height)
			: this()
		{
			Width = width;
			Height = height;
		}

		public double Width { get; set; }
		public double Height { get; set; }

		/// <summary>
		/// Adds the deltas straight to the dimensions with no lower bound, so a size can turn
		/// negative: (5,5) enlarged by (-8,0) is (-3,5).
		/// </summary>
		public void Enlarge(double deltaX, double deltaY)
		{
			Width += deltaX;
			Height += deltaY;
		}

		/// <summary>
		/// Works on the copy passed in and returns it; the caller's size is unchanged.
		/// </summary>
		public static DoubleSize Enlarge(DoubleSize size, double deltaX, double deltaY)
		{
			size.Enlarge(deltaX, deltaY);
			return size;
		}

		#region Operator

		public static bool operator ==(DoubleSize size1, DoubleSize size2)
		{
			return size1.Equals(size2);
		}

		public static bool operator !=(DoubleSize size1, DoubleSize size2)
		{
			return (!size1.Equals(size2));
		}

		public static DoubleSize operator +(DoubleSize size1, DoubleSize size2)
		{
			return new DoubleSize(size1.Width + size2.Width, size1.Height + size2.Height);
		}

		public static DoubleSize operator -(DoubleSize size1, DoubleSize size2)
		{
			return new DoubleSize(size1.Width - size2.Width, size1.Height - size2.Height);
		}

		/// <summary>
		/// Scales both dimensions: (2,3) * 1.5 gives (3,4.5); a negative scalar yields negative
		/// dimensions.
		/// </summary>
		public static DoubleSize operator *(DoubleSize size, double scalar)
		{
			return new DoubleSize(size.Width * scalar, size.Height * scalar);
		}

		public static explicit operator DoubleVector(DoubleSize size)
		{
			return new DoubleVector(size.Width, size.Height);
		}

		public static explicit operator DoublePoint(DoubleSize size)
		{
			return new DoublePoint(size.Width, size.Height);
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

			DoubleSize other = (DoubleSize)obj;

			return other.Width == Width && other.Height == Height;
		}

		public override int GetHashCode()
		{
			// Each dimension is scaled by 100, truncated and XORed, so (1,2) and (2,1) share a
			// hash.
			return (int)(Width * 100) ^ (int)(Height * 100);
		}

		#endregion
	}
}
