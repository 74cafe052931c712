using System.Drawing;
using System.Drawing.Drawing2D;

namespace TorraNor.Drawing
{
	/// <summary>
	/// Represents a section of a pie.
	/// </summary>
	/// <remarks>
	/// All sweeping (angle) operations in TorraNor.Drawing are performed in the direction
	/// of <b>decreasing angle</b>. In other words, for a positive sweep angle, the angle is <b>subtracted</b>
	/// because of the coordinate system clockwise orientation.
	/// </remarks>
	public sealed class PieShape : ArcPieBase
	{
		/// <summary>
		/// Creates a new instance of the <b>PieShape</b> class.
		/// </summary>
		public PieShape()
		{
		}

		/// <summary>
		/// Creates a new instance of the <b>PieShape</b> class with the specified bounds,
		/// start angle, and sweep angle.
		/// </summary>
		/// <param name="bounds">The bounding rectangle that delimits the ellipse which this shape is a part of.</param>
		/// <param name="startAngle">The start angle.</param>
		/// <param name="sweepAngle">The arc sweep.</param>
		public PieShape(RectangleF bounds, float startAngle, float sweepAngle)
			: base(bounds, startAngle, sweepAngle)
		{
		}

		/// <summary>
		/// Copy constructor reached only through CloneCore, so clones always carry the same bounds
		/// and angles as the original.
		/// </summary>
		private PieShape(PieShape original)
			: base(original)
		{
		}

		/// <summary>
		/// Returns a deep copy of this shape.
		/// </summary>
		/// <returns>A deep copy of this shape.</returns>
		protected override Element CloneCore()
		{
			return new PieShape(this);
		}

		/// <summary>
		/// Adds the path of this shape to the specified graphics path.
		/// </summary>
		/// <param name="path">The target path.</param>
		/// <param name="bounds">The shape rectangle.</param>
		protected override void AddPathPoints(GraphicsPath path, RectangleF bounds)
		{
			// AddPie adds the arc plus the two radii back to the centre, so the path encloses the
			// wedge rather than tracing only the curve. It uses the same StartAngle and SweepAngle
			// as DrawFill and DrawEdge, so the path matches what is painted.
			path.AddPie(bounds.X, bounds.Y, bounds.Width, bounds.Height, StartAngle, SweepAngle);
		}

		/// <summary>
		/// Draws the interior of this shape.
		/// </summary>
		/// <param name="graphics">A GDI+ Graphics object.</param>
		/// <param name="brush">The Brush to use.</param>
		protected override void DrawFill(Graphics graphics, Brush brush)
		{
			// Uses the Bounds property, not a passed rectangle, with the same angles as
			// AddPathPoints.
			graphics.FillPie(brush, Bounds.X, Bounds.Y, Bounds.Width, Bounds.Height, StartAngle, SweepAngle);
		}

		/// <summary>
		/// Draws the edges of this shape.
		/// </summary>
		/// <param name="graphics">A GDI+ Graphics object.</param>
		/// <param name="pen">The Pen to use.</param>
		protected override void DrawEdge(Graphics graphics, Pen pen)
		{
			graphics.DrawPie(pen, Bounds.X, Bounds.Y, Bounds.Width, Bounds.Height, StartAngle, SweepAngle);
		}
	}
}
