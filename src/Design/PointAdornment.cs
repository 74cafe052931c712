using System.Drawing;

using TorraNor.Drawing;

namespace TorraNor.Drawing.Design
{
	/// <summary>
	/// Grab points on the vertices of a multi-point shape, or on the grab points of the designer.
	/// </summary>
	internal class PointAdornment : Adornment
	{
		private static Brush highlightBrush = new SolidBrush(Color.FromArgb(89, 143, 255));

		// the points in device coordinates
		private Vector[] points;

		// index of the selected point, or -1
		private int selection;

		// if true, the point after the selected one is highlighted too
		private bool highlightTwo;

		/// <summary>
		/// Shows the points of a shape; the selected point (and the next one if
		/// <paramref name="highlightTwo"/> is set) is highlighted.
		/// </summary>
		public PointAdornment(MultiPointShape shape, bool highlightTwo, int selection)
			: this(shape.Points, shape.GetElementToDeviceMatrix())
		{
			this.highlightTwo = highlightTwo;
			this.selection = selection;
		}

		/// <summary>
		/// Shows the given points, transformed to device coordinates by <paramref name="matrix"/>.
		/// </summary>
		public PointAdornment(PointList points, FMatrix matrix)
		{
			// The points are converted once, here. Later changes to the shape are not reflected
			// until a new adornment is made.
			this.points = new Vector[points.Count];
			for (int i = 0; i < this.points.Length; i++)
				this.points[i] = matrix.TransformPoint(points[i]);
			// Nothing is selected by default. The shape constructor sets the selection after this
			// one runs.
			this.selection = -1;
		}

		public override Rectangle PixelBounds
		{
			get
			{
				if (points.Length == 0)
					return Rectangle.Empty;

				// The union starts from the first handle, which is why an empty list returns early
				// above.
				Rectangle r = HandleRectangle(0);
				for (int i = 1; i < points.Length; i++)
					r = Rectangle.Union(r, HandleRectangle(i));

				// the pen draws one pixel beyond the rectangle
				r.Width += 1;
				r.Height += 1;
				return r;
			}
		}

		public override void Draw(Graphics graphics)
		{
			for (int i = 0; i < points.Length; i++)
			{
				Rectangle r = HandleRectangle(i);
				graphics.FillRectangle(IsHighlighted(i) ? highlightBrush : Brushes.White, r);
				graphics.DrawRectangle(Pens.Black, r);
			}
		}

		/// <summary>
		/// Returns <see cref="HitResult.HandlePoint"/> and the index of the point under
		/// <paramref name="p"/> (device coordinates), or <see cref="HitResult.None"/> and -1.
		/// </summary>
		public HitResult GetHitTest(Point p, out int hitIndex)
		{
			// the points drawn last are on top
			for (int i = points.Length - 1; i >= 0; i--)
			{
				Rectangle r = HandleRectangle(i);
				// A hit counts one pixel beyond the drawn handle on every side, which makes small
				// handles easier to hit.
				r.Inflate(1, 1);
				if (r.Contains(p))
				{
					hitIndex = i;
					return HitResult.HandlePoint;
				}
			}

			hitIndex = -1;
			return HitResult.None;
		}

		private bool IsHighlighted(int index)
		{
			if (selection < 0)
				return false;

			// When the last point is selected, selection + 1 is past the end, so only one point is
			// highlighted.
			return index == selection || (highlightTwo && index == selection + 1);
		}

		private Rectangle HandleRectangle(int index)
		{
			Vector p = points[index];
			// The handle is centred on the rounded point with integer halving. For example, a size
			// of 7 and a point at (10, 20) give a rectangle at (7, 17), 7 by 7.
			return new Rectangle(
				CoordMath.Round(p.X) - grabHandleSize / 2, CoordMath.Round(p.Y) - grabHandleSize / 2,
				grabHandleSize, grabHandleSize);
		}
	}
}
