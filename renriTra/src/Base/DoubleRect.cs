/*
 * An axis-aligned rectangle stored as top-left X and Y plus Width and Height; edges, corners and
 * center are computed on each read. Normalize, Inflate and Offset change the value in place, while
 * their static twins work on a copy and return it. Intersect, Union and FromLTRB build new values
 * from edge coordinates. Containment and intersection tests treat edges as inside. Text form is
 * 'X;Y;Width;Height' through DoubleRectConverter.
 */
using System;
using System.ComponentModel;
using System.Linq;

namespace renriTra.Base
{
    [TypeConverter(typeof(DoubleRectConverter))]
	public struct DoubleRect
	{
		public static readonly DoubleRect Zero = new DoubleRect();

		public DoubleRect(double x, double y, double width, double height)
			: this()
		{
			X = x;
			Y = y;
			Width = width;
			Height = height;
		}

		public DoubleRect(DoublePoint location, DoubleSize size)
			: this()
		{
			X = location.X;
			Y = location.Y;
			Width = size.Width;
			Height = size.Height;
		}

		#region Properties

		public double X { get; set; }
		public double Y { get; set; }
		public double Width { get; set; }
		public double Height { get; set; }

		public DoublePoint Location { get { return new DoublePoint(X, Y); } }
		public DoubleSize Size { get { return new DoubleSize(Width, Height); } }
		public DoublePoint Center { get { return new DoublePoint(CenterX, CenterY); } }

		public DoublePoint TopLeft { get { return new DoublePoint(X, Y); } }
		public DoublePoint TopRight { get { return new DoublePoint(Right, Y); } }
		public DoublePoint BottomLeft { get { return new DoublePoint(X, Bottom); } }
		public DoublePoint BottomRight { get { return new DoublePoint(Right, Bottom); } }

		public double Left { get { return X; } }
		public double Top { get { return Y; } }
		public double Right { get { return X + Width; } }
		public double Bottom { get { return Y + Height; } }
		public double CenterX { get { return X + Width / 2; } }
		public double CenterY { get { return Y + Height / 2; } }

		/// <summary>
		/// True when either dimension is exactly 0; a rectangle with a negative Width or Height is
		/// not reported as zero.
		/// </summary>
		public bool IsZero { get { return (Width == 0 || Height == 0); } }

		#endregion

		#region Methods

		/// <summary>
		/// Collects the four edges, passes any reversed pair (Right below Left, Bottom below Top)
		/// through Tools.Swap, then lets FromLTRB recompute X, Y, Width and Height from the edges.
		/// </summary>
		public void Normalize()
		{
			// Left, Top, Right, Bottom
			var resLTRB = new double[] { Left, Top, Right, Bottom };
			if (resLTRB[2] < resLTRB[0])
				Tools.Swap<double>(ref resLTRB[0], ref resLTRB[2]);
			if (resLTRB[3] < resLTRB[1])
				Tools.Swap<double>(ref resLTRB[1], ref resLTRB[3]);

			this = FromLTRB(resLTRB[0], resLTRB[1], resLTRB[2], resLTRB[3]);
		}

		/// <summary>
		/// Moves each side outward by the delta, so the size changes by twice the delta: X 10,
		/// Width 20, deltaX 3 gives X 7, Width 26. Negative deltas shrink the rectangle. If either
		/// dimension ends below 0, the whole value, location included, becomes Zero. This also
		/// happens for an input that already had a negative size.
		/// </summary>
		public void Inflate(double deltaX, double deltaY)
		{
			X -= deltaX;
			Y -= deltaY;

			Width += deltaX + deltaX;
			Height += deltaY + deltaY;

			// Note: Windows的Rectangle在Width / Height为负数时依然有效
			if (Width < 0 || Height < 0)
			{
				this = DoubleRect.Zero;
			}
		}

		public void Offset(double offsetX, double offsetY)
		{
			X += offsetX;
			Y += offsetY;
		}

		/// <summary>
		/// Inclusive on all edges: for (0,0,10,10) the point (10,10) is contained.
		/// </summary>
		public bool Contains(double x, double y)
		{
			return
				Left <= x && Right >= x &&
				Top <= y && Bottom >= y;
		}

		public bool Contains(DoublePoint point)
		{
			return Contains(point.X, point.Y);
		}

		public bool Contains(DoubleRect rect)
		{
			return
				Left <= rect.Left && Right >= rect.Right &&
				Top <= rect.Top && Bottom >= rect.Bottom;
		}

		/// <summary>
		/// Edges that only touch count as intersecting: (0,0,10,10) and (10,0,5,5) return true.
		/// </summary>
		public bool IntersectsWith(DoubleRect rect)
		{
			return
				rect.Left <= Right && rect.Right >= Left &&
				rect.Top <= Bottom && rect.Bottom >= Top;
		}

		/// <summary>
		/// Edges are read as X and Right, so the inputs are expected to have non-negative sizes.
		/// Touching rectangles give a zero-width or zero-height result at the shared edge rather
		/// than Zero: (0,0,10,10) with (10,0,5,5) gives (10,0,0,5).
		/// </summary>
		public static DoubleRect Intersect(DoubleRect a, DoubleRect b)
		{
			double left = Math.Max(a.X, b.X);
			double right = Math.Min(a.Right, b.Right);
			double top = Math.Max(a.Y, b.Y);
			double bottom = Math.Min(a.Bottom, b.Bottom);

			if (right >= left && bottom >= top)
			{
				return new DoubleRect(left, top, right - left, bottom - top);
			}
			else
			{
				return Zero;
			}
		}

		/// <summary>
		/// Returns the smallest rectangle covering both inputs, empty ones included: the union of
		/// Zero and (5,5,2,2) is (0,0,7,7).
		/// </summary>
		public static DoubleRect Union(DoubleRect a, DoubleRect b)
		{
			double left = Math.Min(a.X, b.X);
			double right = Math.Max(a.Right, b.Right);
			double top = Math.Min(a.Y, b.Y);
			double bottom = Math.Max(a.Bottom, b.Bottom);

			return new DoubleRect(left, top, right - left, bottom - top);
		}

		/// <summary>
		/// The argument is a copy, so the caller's rectangle is untouched; the static Inflate and
		/// Offset below follow the same pattern.
		/// </summary>
		public static DoubleRect Normalize(DoubleRect rect)
		{
			rect.Normalize();
			return rect;
		}

		public static DoubleRect Inflate(DoubleRect rect, double deltaX, double deltaY)
		{
			rect.Inflate(deltaX, deltaY);
			return rect;
		}

		public static DoubleRect Offset(DoubleRect rect, double offsetX, double offsetY)
		{
			rect.Offset(offsetX, offsetY);
			return rect;
		}

		/// <summary>
		/// Width and Height come out negative when right is less than left or bottom is less than
		/// top.
		/// </summary>
		public static DoubleRect FromLTRB(double left, double top, double right, double bottom)
		{
			return new DoubleRect(left, top, right - left, bottom - top);
		}

		#endregion

		#region Operator

		public static bool operator ==(DoubleRect rect1, DoubleRect rect2)
		{
			return rect1.Equals(rect2);
		}

		public static bool operator !=(DoubleRect rect1, DoubleRect rect2)
		{
			return (!rect1.Equals(rect2));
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

			DoubleRect otherRect = (DoubleRect)obj;

			return
				otherRect.X == X && otherRect.Y == Y &&
				otherRect.Width == Width && otherRect.Height == Height;
		}

		public override int GetHashCode()
		{
			// XOR of the four components, each scaled by 100 and truncated; as with DoublePoint,
			// values within about 0.01 of each other tend to share a hash.
			return
				(int)(X * 100) ^ (int)(Y * 100) ^
				(int)(Width * 100) ^ (int)(Height * 100);
		}

		#endregion
	}
}
