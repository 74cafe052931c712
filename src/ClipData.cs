using System.Drawing;
using System.Drawing.Drawing2D;

namespace TorraNor.Drawing
{
	/// <summary>
	/// One clip level of a <see cref="DrawContext"/>: the graphics state to restore and the
	/// erase and draw clip rectangles in pixels.
	/// </summary>
	internal struct ClipData
	{
		/// <summary>
		/// A default ClipData has a null state and empty rectangles. ClipDataStack.Pop writes one
		/// over each popped slot.
		/// </summary>
		private GraphicsState state;
		private Rectangle eraseClip;
		private Rectangle drawClip;

		public ClipData(GraphicsState state, Rectangle eraseClip, Rectangle drawClip)
		{
			this.state = state;
			this.eraseClip = eraseClip;
			this.drawClip = drawClip;
		}

		public GraphicsState State
		{
			get { return state; }
		}

		public Rectangle EraseClip
		{
			get { return eraseClip; }
		}

		public Rectangle DrawClip
		{
			get { return drawClip; }
		}
	}
}
