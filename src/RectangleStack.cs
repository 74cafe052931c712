using System;
using System.Drawing;

namespace TorraNor.Drawing
{
	/// <summary>
	/// A stack of <see cref="System.Drawing.Rectangle"/> objects.
	/// </summary>
	internal class RectangleStack
	{
		private Rectangle[] array;
		private int size;

		/// <summary>
		/// Creates a new instance of the <b>RectangleStack</b> class.
		/// </summary>
		public RectangleStack()
		{
			// Starts with room for 16 rectangles and doubles when full.
			array = new Rectangle[16];
		}

		public Rectangle Top
		{
			// Top, Pop and Union all throw on an empty stack.
			get { return array[size - 1]; }
		}
		
		public void Push(Rectangle r)
		{
			if (size == array.Length)
			{
				// Expand space
				Rectangle[] larger = new Rectangle[2 * array.Length];
				Array.Copy(array, 0, larger, 0, size);
				array = larger;
			}
			array[size++] = r;
		}
		
		public void Pop()
		{
			// The vacated slot is cleared so a stale rectangle is not left behind.
			array[--size] = Rectangle.Empty;
		}
		
		public void Clear()
		{
			Array.Clear(array, 0, size);
			size = 0;
		}
		
		public void Union(Rectangle r)
		{
			if (r.IsEmpty)
			{
				return;
			}
			
			Rectangle top = Top;
			// An empty top is replaced, not unioned. Union of Empty and (10,10,5,5) would give
			// (0,0,15,15).
			if (top.IsEmpty)
			{
				array[size - 1] = r;
			}
			else
			{
				array[size - 1] = Rectangle.Union(top, r);
			}
		}
	}
}
