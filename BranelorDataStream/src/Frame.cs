using System;

namespace Branelor.DataStream
{
    /// <summary>
    /// A rectangle whose edges are inclusive and whose coordinates are one based.
    /// </summary>
    public class Frame
	{
		/// <summary>
		/// Left
		/// </summary>
		public int Left { get; set; }

		/// <summary>
		/// Top
		/// </summary>
		public int Top { get; set; }

		/// <summary>
		/// Right
		/// </summary>
		public int Right { get; set; }

		/// <summary>
		/// Bottom
		/// </summary>
		public int Bottom { get; set; }

		/// <summary>
		/// Width
		/// </summary>
		public int Width { get { return 1 + Right - Left; } }

		/// <summary>
		/// Height
		/// </summary>
		public int Height { get { return 1 + Bottom - Top; } }


		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="left"></param>
		/// <param name="top"></param>
		/// <param name="right"></param>
		/// <param name="bottom"></param>
		public Frame(int left, int top, int right, int bottom)
		{
			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;
		}

		/// <summary>
		/// Copy Constructor
		/// </summary>
		/// <param name="frame"></param>
		public Frame(Frame frame)
		{
			Left = frame.Left;
			Top = frame.Top;
			Right = frame.Right;
			Bottom = frame.Bottom;
		}

		/// <summary>
		/// Default constructor
		/// </summary>
		public Frame()
		{
			Left = 1;
			Top = 1;
			Right = 1;
			Bottom = 1;
		}

		/// <summary>
		/// Check if a point is inside this rectangle
		/// </summary>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <returns></returns>
		public bool Containes(int x, int y)
		{
			// All edges are inclusive.
			return x >= Left && x <= Right && y >= Top && y <= Bottom;
		}

		/// <summary>
		/// Check if another rectangle is completely inside this rectangle
		/// </summary>
		/// <param name="frame"></param>
		/// <returns></returns>
		public bool Containes(Frame frame)
		{
			return frame.Left >= Left && frame.Right <= Right && frame.Top >= Top && frame.Bottom <= Bottom;
		}

		public bool Overlaps(Frame frame)
		{
			// Frames that only share an edge row or column count as overlapping.
			return (Left <= frame.Right && Right >= frame.Left) && (Top <= frame.Bottom && Bottom >= frame.Top);
		}

		public override bool Equals(object obj)
		{
			// Frames compare only with objects of exactly the same type, so a subclass instance is
			// never equal.
			if (obj != null && GetType().Equals(obj.GetType()))
			{
				var comp = (Frame)obj;
				return Left == comp.Left && Right == comp.Right && Top == comp.Top && Bottom == comp.Bottom;
			}
			else
			{
				return false;
			}

		}

		// to keep consistency with Equals
		public override int GetHashCode()
		{
			// Overflow wraps around here instead of throwing. The hash uses the same four fields
			// as Equals.
			unchecked
			{
				int result = Left;
				result = (result * 397) ^ Top;
				result = (result * 397) ^ Right;
				result = (result * 397) ^ Bottom;
				return result;
			}
		}

		public override string ToString()
		{
			return "Left=" + Left.ToString() + " Top=" + Top.ToString() + " Right=" + Right.ToString() + " Bottom=" + Bottom.ToString();
		}
	}
}
