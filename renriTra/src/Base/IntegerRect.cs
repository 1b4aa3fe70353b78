/*
 * The integer counterpart of DoubleRect: X, Y, Width and Height, with edges, corners and center
 * computed on read. It has in-place Normalize, Inflate and Offset plus static copies, inclusive
 * containment and intersection tests, and Intersect, Union and FromLTRB built from edge values. It
 * widens implicitly to DoubleRect and comes back from one through Ceiling, Truncate or Round, each
 * applied to the four stored fields separately. Text form is 'X;Y;Width;Height' through
 * IntegerRectConverter.
 */
using System;
using System.ComponentModel;
using System.Linq;

namespace renriTra.Base
{
    [TypeConverter(typeof(IntegerRectConverter))]
	public struct IntegerRect
	{
		public static readonly IntegerRect Zero = new IntegerRect();

		public IntegerRect(int x, int y, int width, int height)
			: this()
		{
			X = x;
			Y = y;
			Width = width;
			Height = height;
		}

		public IntegerRect(IntegerPoint location, IntegerSize size)
			: this()
		{
			X = location.X;
			Y = location.Y;
			Width = size.Width;
			Height = size.Height;
		}

		#region Properties

		public int X { get; set; }
		public int Y { get; set; }
		public int Width { get; set; }
		public int Height { get; set; }

		public IntegerPoint Location { get { return new IntegerPoint(X, Y); } }
		public IntegerSize Size { get { return new IntegerSize(Width, Height); } }
		public IntegerPoint Center { get { return new IntegerPoint(CenterX, CenterY); } }

		public IntegerPoint TopLeft { get { return new IntegerPoint(X, Y); } }
		public IntegerPoint TopRight { get { return new IntegerPoint(Right, Y); } }
		public IntegerPoint BottomLeft { get { return new IntegerPoint(X, Bottom); } }
		public IntegerPoint BottomRight { get { return new IntegerPoint(Right, Bottom); } }

		public int Left { get { return X; } }
		public int Top { get { return Y; } }
		public int Right { get { return X + Width; } }
		public int Bottom { get { return Y + Height; } }
		/// <summary>
		/// Integer division truncates toward zero: X 0 with Width 5 gives CenterX 2, and Width -5
		/// gives -2.
		/// </summary>
		public int CenterX { get { return X + Width / 2; } }
		public int CenterY { get { return Y + Height / 2; } }

		public bool IsZero { get { return (Width == 0 || Height == 0); } }

		#endregion

		#region Methods

		/// <summary>
		/// Same steps as DoubleRect.Normalize using named locals: reversed edge pairs go through
		/// Tools.Swap, then FromLTRB recomputes position and size from the four edges.
		/// </summary>
		public void Normalize()
		{
			int left = Left;
			int top = Top;
			int right = Right;
			int bottom = Bottom;

			if (right < left)
				Tools.Swap<int>(ref left, ref right);
			if (bottom < top)
				Tools.Swap<int>(ref top, ref bottom);

			this = FromLTRB(left, top, right, bottom);
		}

		/// <summary>
		/// Each side moves out by the delta, so the size changes by twice it: X 10, Width 20,
		/// deltaX -4 gives X 14, Width 12. A result with a negative Width or Height becomes Zero,
		/// location included.
		/// </summary>
		public void Inflate(int deltaX, int deltaY)
		{
			X -= deltaX;
			Y -= deltaY;

			Width += deltaX + deltaX;
			Height += deltaY + deltaY;

			// Note: Windows的Rectangle在Width / Height为负数时依然有效
			if (Width < 0 || Height < 0)
			{
				this = Zero;
			}
		}

		public void Offset(int offsetX, int offsetY)
		{
			X += offsetX;
			Y += offsetY;
		}

		public bool Contains(int x, int y)
		{
			return
				Left <= x && Right >= x &&
				Top <= y && Bottom >= y;
		}

		public bool Contains(IntegerPoint point)
		{
			return Contains(point.X, point.Y);
		}

		/// <summary>
		/// Inclusive, so a rectangle contains itself, and one lying flush against an inner edge
		/// still counts.
		/// </summary>
		public bool Contains(IntegerRect rect)
		{
			return
				Left <= rect.Left && Right >= rect.Right &&
				Top <= rect.Top && Bottom >= rect.Bottom;
		}

		public bool IntersectsWith(IntegerRect rect)
		{
			return
				rect.Left <= Right && rect.Right >= Left &&
				rect.Top <= Bottom && rect.Bottom >= Top;
		}

		/// <summary>
		/// Edges are read as X and Right, so the inputs are expected to have non-negative sizes. A
		/// shared edge yields a zero-width or zero-height result rather than Zero.
		/// </summary>
		public static IntegerRect Intersect(IntegerRect a, IntegerRect b)
		{
			int left = Math.Max(a.X, b.X);
			int right = Math.Min(a.Right, b.Right);
			int top = Math.Max(a.Y, b.Y);
			int bottom = Math.Min(a.Bottom, b.Bottom);

			if (right >= left && bottom >= top)
			{
				return new IntegerRect(left, top, right - left, bottom - top);
			}
			else
			{
				return Zero;
			}
		}

		/// <summary>
		/// Covers both inputs, empty ones included, so a union with Zero always stretches to the
		/// origin.
		/// </summary>
		public static IntegerRect Union(IntegerRect a, IntegerRect b)
		{
			int left = Math.Min(a.X, b.X);
			int right = Math.Max(a.Right, b.Right);
			int top = Math.Min(a.Y, b.Y);
			int bottom = Math.Max(a.Bottom, b.Bottom);

			return new IntegerRect(left, top, right - left, bottom - top);
		}

		/// <summary>
		/// The argument is a copy, so only the returned value is normalized; the static Inflate and
		/// Offset below follow the same pattern.
		/// </summary>
		public static IntegerRect Normalize(IntegerRect rect)
		{
			rect.Normalize();
			return rect;
		}

		public static IntegerRect Inflate(IntegerRect rect, int deltaX, int deltaY)
		{
			rect.Inflate(deltaX, deltaY);
			return rect;
		}

		public static IntegerRect Offset(IntegerRect rect, int offsetX, int offsetY)
		{
			rect.Offset(offsetX, offsetY);
			return rect;
		}

		public static IntegerRect FromLTRB(int left, int top, int right, int bottom)
		{
			return new IntegerRect(left, top, right - left, bottom - top);
		}

		#endregion

		#region Operator

		public static bool operator ==(IntegerRect rect1, IntegerRect rect2)
		{
			return rect1.Equals(rect2);
		}

		public static bool operator !=(IntegerRect rect1, IntegerRect rect2)
		{
			return (!rect1.Equals(rect2));
		}

		public static implicit operator DoubleRect(IntegerRect rect)
		{
			return new DoubleRect(
				rect.X, rect.Y,
				rect.Width, rect.Height);
		}

		/// <summary>
		/// Ceiling is applied to position and size independently, so Right can move by up to two
		/// units: (0.5,0,1.2,1) gives (1,0,2,1), whose Right is 3 against the original 1.7.
		/// </summary>
		public static IntegerRect Ceiling(DoubleRect rect)
		{
			return new IntegerRect(
				(int)Math.Ceiling(rect.X),
				(int)Math.Ceiling(rect.Y),
				(int)Math.Ceiling(rect.Width),
				(int)Math.Ceiling(rect.Height));
		}

		/// <summary>
		/// Truncates each field toward zero: (1.9,-0.9,2.9,3) gives (1,0,2,3).
		/// </summary>
		public static IntegerRect Truncate(DoubleRect rect)
		{
			return new IntegerRect(
				(int)rect.X, (int)rect.Y,
				(int)rect.Width, (int)rect.Height);
		}

		/// <summary>
		/// Rounds each field with Math.Round's default half-to-even rule, so 0.5 becomes 0 and 1.5
		/// becomes 2.
		/// </summary>
		public static IntegerRect Round(DoubleRect rect)
		{
			return new IntegerRect(
				(int)Math.Round(rect.X),
				(int)Math.Round(rect.Y),
				(int)Math.Round(rect.Width),
				(int)Math.Round(rect.Height));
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

			IntegerRect otherRect = (IntegerRect)obj;

			return
				otherRect.X == X && otherRect.Y == Y &&
				otherRect.Width == Width && otherRect.Height == Height;
		}

		public override int GetHashCode()
		{
			// XOR of all four fields, so rectangles whose fields are permutations of each other
			// share a hash.
			return X ^ Y ^ Width ^ Height;
		}

		#endregion
	}
}
