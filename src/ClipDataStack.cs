using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace TorraNor.Drawing
{
	/// <summary>
	/// A stack of <see cref="ClipData"/> records, used by <see cref="DrawContext"/> PushClip and PopClip.
	/// </summary>
	internal sealed class ClipDataStack
	{
		private ClipData[] array;
		private int size;

		/// <summary>
		/// Creates a new instance of the <b>ClipDataStack</b> class.
		/// </summary>
		public ClipDataStack()
		{
			array = new ClipData[8];
		}

		public int Count
		{
			get { return size; }
		}

		public ClipData Top
		{
			get
			{
				Check.Operation(size > 0, "The clip stack is empty.");
				return array[size - 1];
			}
		}

		public void Push(GraphicsState state, Rectangle eraseClip, Rectangle drawClip)
		{
			if (size == array.Length)
			{
				// The capacity doubles when full (8, 16, 32 and so on), so pushing stays cheap on
				// average.
				ClipData[] newArray = new ClipData[2 * array.Length];
				Array.Copy(array, 0, newArray, 0, size);
				array = newArray;
			}
			array[size++] = new ClipData(state, eraseClip, drawClip);
		}

		public ClipData Pop()
		{
			// Top throws InvalidOperationException on an empty stack before size is decremented,
			// so size never goes negative.
			ClipData top = Top;
			// Clear the freed slot so the stack no longer holds the popped GraphicsState.
			array[--size] = new ClipData();
			return top;
		}
	}
}
