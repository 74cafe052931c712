using System.Drawing;

using TorraNor.Drawing;

namespace TorraNor.Drawing.Design
{
	internal abstract class Adornment
	{
		public abstract void Draw(Graphics graphics);

		public abstract Rectangle PixelBounds { get; }

		protected static int grabHandleSize = 6;

		/// <summary>
		/// A handle/rectangle needs to be so big to be able to grab with mouse.
		/// </summary>
		protected static int minSize = grabHandleSize * 2;

		/// <summary>
		/// Grows a too-small side to minSize around its centre. For example, width 4 becomes 12 and
		/// X moves left by 4.
		/// </summary>
		protected static Rectangle SmallestRectangle(Rectangle r)
		{
			if (r.Width < minSize)
			{
				r.X -= (minSize - r.Width) / 2;
				r.Width = minSize;
			}
			if (r.Height < minSize)
			{
				r.Y -= (minSize - r.Height) / 2;
				r.Height = minSize;
			}
			return r;
		}
	}
}
